using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using Talberen.Common.Logging;

namespace Talberen.Core.ClientData
{
    /// <summary>
    /// Process-wide holder of the MEF catalog and container; it is created once by
    /// AssembleProcessorComponents and then queried through GetObject.
    /// </summary>
    public class CompositionHelper : IDisposable
    {
        #region Private Variables

        /// <summary>
        /// catalog
        /// </summary>
        private AggregateCatalog catalog = null;

        /// <summary>
        /// container
        /// </summary>
        private CompositionContainer container = null;

        #endregion

        /// <summary>
        /// static variable to get the Lasted MEF object created
        /// </summary>
        private static CompositionHelper _compositionHelper = null;

        /// <summary>
        /// Used for locking the object.
        /// </summary>
        private static object _lockObject = new object();


        /// <summary>
        /// Guards Dispose so that the catalog and container are released at most once.
        /// </summary>
        private bool disposed = false;

        #region Constructors

        /// <summary>
        /// Initializes MEF object from the directory of the executing assembly
        /// </summary>
        private CompositionHelper()
        {
            catalog = new AggregateCatalog();
            // Two catalogs are combined so that the core plug-ins and the recorder assembly, both
            // loaded from the executing assembly's folder, share one container.
            catalog.Catalogs.Add(new DirectoryCatalog(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Talberen.Core.*.dll"));
            catalog.Catalogs.Add(new DirectoryCatalog(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Talberen.SapTransaction.Recorder.dll"));
            container = new CompositionContainer(catalog);
            // Composes this instance against the catalog; parts are built lazily later, when
            // GetExports values are read.
            container.ComposeParts(this);
        }

        /// <summary>
        /// Initializes MEF object custom assembly path containing .dlls projects for SAPAutomation
        /// </summary>
        /// <param name="assemblyPath"></param>
        private CompositionHelper(string assemblyPath)
        {
            catalog = new AggregateCatalog();
            // The custom-path constructor loads only Talberen.Core.*.dll, so the recorder assembly
            // is not part of the catalog on this path.
            catalog.Catalogs.Add(new DirectoryCatalog(assemblyPath, "Talberen.Core.*.dll"));
            container = new CompositionContainer(catalog);
            container.ComposeParts(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the shared container once. A null or empty assemblyPath uses the program folder.
        /// Once the instance exists, later calls return without doing anything, even if they pass a
        /// different path.
        /// </summary>
        public static void AssembleProcessorComponents(string assemblyPath = null)
        {
            try
            {
                TalberenLogger.Instance.LogInformation("Call received for assemble components");
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads from both creating it.
                if (_compositionHelper == null)
                {
                    lock (_lockObject)
                    {
                        if (_compositionHelper == null)
                        {
                            //Load Automation Components
                            if (string.IsNullOrEmpty(assemblyPath))
                            {
                                _compositionHelper = new CompositionHelper();
                            }
                            else
                            {
                                _compositionHelper = new CompositionHelper(assemblyPath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error occurred in assemble components :", ex);
                // For type-load failures only the first loader exception is logged, but all of
                // them are rethrown together inside an AggregateException, so callers see every
                // assembly that failed to load.
                var e = ex as ReflectionTypeLoadException;
                if (e != null)
                {
                    var loaderExceptions = e.LoaderExceptions;
                    if (loaderExceptions != null && loaderExceptions.Length > 0)
                    {
                        TalberenLogger.Instance.LogError("ReflectionTypeLoadException occurred in assemble components :", loaderExceptions[0]);
                    }
                    throw new AggregateException(e.Message, loaderExceptions);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the first export of T whose "MetaData" metadata string equals pType, or
        /// default(T) when none matches. AssembleProcessorComponents must have run first, because
        /// _compositionHelper is dereferenced without a check.
        /// </summary>
        public static T GetObject<T>(string pType)
        {
            T retObj;
            retObj = default(T);
            try
            {
                // Uses the same lock as creation, so lookups never overlap composition or each
                // other.
                lock (_lockObject)
                {
                    IEnumerable<Lazy<T, IDictionary<string, object>>> uiCompObj = _compositionHelper.container.GetExports<T, IDictionary<string, object>>();
                    foreach (Lazy<T, IDictionary<string, object>> CompObj in uiCompObj)
                    {
                        // Every export of T must carry a "MetaData" entry; a missing key throws
                        // KeyNotFoundException from the indexer, and a non-string value makes the
                        // cast fail.
                        if ((string)CompObj.Metadata["MetaData"] == pType)
                        {
                            // Reading Value creates the part here, so composition errors surface
                            // at this line and are caught below.
                            retObj = CompObj.Value;
                            break;
                        }
                    }
                    return retObj;
                }
            }
            catch (ReflectionTypeLoadException radExcep)
            {
                if (radExcep.LoaderExceptions != null && radExcep.LoaderExceptions.Length > 0)
                {
                    TalberenLogger.Instance.LogError("ReflectionTypeLoadException in GetObject :", radExcep.LoaderExceptions[0]);
                }
                else
                {
                    TalberenLogger.Instance.LogError("ReflectionTypeLoadException in GetObject :", radExcep);
                }

                throw;
            }
            catch (Exception exp)
            {
                TalberenLogger.Instance.LogError("Error occurrd in GetObject of composition helper :", exp);
                throw;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose resources
        /// </summary>
        /// <param name="disposing">Is disposing or Finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Both objects are owned by this instance and are released only on the
                    // disposing path; the finalizer path leaves managed objects alone.
                    if (catalog != null)
                        catalog.Dispose();

                    if (container != null)
                        container.Dispose();
                }

                this.disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Use C# destructor syntax for finalization code.
        /// This destructor will run only if the Dispose method 
        /// does not get called.
        /// It gives your base class the opportunity to finalize.
        /// Do not provide destructors in types derived from this class.
        /// </summary>
        ~CompositionHelper()
        {
            Dispose(false);
        }
        #endregion
    }
}
