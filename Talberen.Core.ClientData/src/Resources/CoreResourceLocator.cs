namespace Talberen.Core.ClientData.Resources
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Resources;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Core resource manager key for <see cref="CoreResourceLocator"/>
    /// </summary>
    public static class ResourceManagerName
    {
        /// <summary>
        /// Client data core resource manager key
        /// </summary>
        public static readonly string CoreResourceManager = "CoreResourceManager";

        /// <summary>
        /// Adapter resource manager key
        /// </summary>
        public static readonly string AdapterResourceManager = "AdapterResourceManager";
    }

    /// <summary>
    /// Core resource locator.
    /// Resolves all the resources registered in resource locator.
    /// This class is only accessible via its singleton properties.
    /// </summary>
    public class CoreResourceLocator
    {
        private static CoreResourceLocator resourceServiceInstance = null;

        private static object lockObject = new object();

        /// <summary>
        /// Gets the current service instance
        /// </summary>
        public static CoreResourceLocator Current
        {
            get
            {
                // Checked again inside the lock so that two threads racing past this first check
                // still create only one instance.
                if (resourceServiceInstance == null)
                {
                    lock (lockObject)
                    {
                        if (resourceServiceInstance == null)
                        {
                            // The constructor loads and scans assemblies. If it throws, the field
                            // stays null, so the exception reaches the caller and the next access
                            // tries again.
                            resourceServiceInstance = new CoreResourceLocator();
                        }
                    }
                }

                return resourceServiceInstance;
            }
        }

        private Dictionary<string, ResourceManager> resourceManagerCollection = null;

        /// <summary>
        /// Captured when the singleton is built, so later changes to the thread's UI culture are
        /// not seen unless this property is set.
        /// </summary>
        private CultureInfo uiCulture = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Gets or sets the name related to a specific culture.
        /// </summary>
        public CultureInfo UICulture
        {
            get { return uiCulture; }
            set { uiCulture = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreResourceLocator"/> class.
        /// This is a private constructor.
        /// </summary>
        private CoreResourceLocator()
        {
            resourceManagerCollection = new Dictionary<string, ResourceManager>();
            DiscoverAllCoreResourceModules();
        }

        /// <summary>
        /// Allows to search and discover assemblies which contains the Core resource modules
        /// </summary>
        private void DiscoverAllCoreResourceModules()
        {
            // CodeBase is a URI, so it is turned into a local path to get the folder this assembly
            // was loaded from.
            string assemblyFolder = Path.GetDirectoryName(new Uri(typeof(CoreResourceLocator).Assembly.CodeBase).LocalPath);
            var resourceDlls = Directory.GetFiles(assemblyFolder, "Talberen.Core*.Resources.dll");

            if(resourceDlls != null && resourceDlls.Length > 0)
            {
                foreach (var eachFile in resourceDlls)
                {
                    // GetTypes throws if any type in the assembly fails to load, and that aborts
                    // discovery for every later file.
                    Assembly coreAssembly = Assembly.LoadFrom(eachFile);
                    var resourceModules = coreAssembly.GetTypes().Where(resourceModuleType => Attribute.IsDefined(resourceModuleType, typeof(CoreResourcesAttribute))).ToList();
                    if (resourceModules != null && resourceModules.Count > 0)
                    {
                        foreach (var moduleType in resourceModules)
                        {
                            // Activator throws for a marked type with no public parameterless
                            // constructor. A marked type that does not derive from
                            // CoreResourceModuleBase is skipped.
                            CoreResourceModuleBase resourceModule = Activator.CreateInstance(moduleType) as CoreResourceModuleBase;
                            if (resourceModule != null)
                            {
                                resourceModule.RegisterResourceManager(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all registered resource managers.
        /// </summary>
        /// <param name="assemblyPath">assemblyPath parameter</param>
        public void AssembleResourceComponents(string assemblyPath = null)
        {
            // The parameter is not used. Nothing is discovered again afterwards, so GetValue
            // throws for every key until managers are registered again.
            resourceManagerCollection.Clear();
        }

        /// <summary>
        /// This method can be used to register various resource managers which
        /// can then be used to get resource keys declared by applications
        /// and embedded into resources.dll
        /// </summary>
        /// <param name="managerKey">Resource manager Key</param>
        /// <param name="resourceManager">Resource manager object</param>
        public void RegisterResourceManager(string managerKey, ResourceManager resourceManager)
        {
            // Registering an existing key replaces its manager, so when modules share a key the
            // last one registered wins.
            if (!resourceManagerCollection.ContainsKey(managerKey))
            {
                resourceManagerCollection.Add(managerKey, resourceManager);
            }
            else
            {
                resourceManagerCollection[managerKey] = resourceManager;
            }
        }

        /// <summary>
        /// Gets appropriate key value registered in a given manager key.
        /// </summary>
        /// <param name="managerKey">Resource manager key</param>
        /// <param name="resourceKey">Resource key</param>
        /// <returns>Resource value</returns>
        public string GetValue(string managerKey, string resourceKey)
        {
            string resourceValue = string.Empty;
            // An unknown manager key throws instead of returning empty. A known manager with a
            // missing resource key returns whatever GetString gives, which can be null.
            if (resourceManagerCollection.ContainsKey(managerKey))
            {
                ResourceManager mgr = resourceManagerCollection[managerKey];
                resourceValue = mgr.GetString(resourceKey, UICulture);
            }
            else
            {
                throw new ArgumentException(string.Format("Resource Manager {0} not found", managerKey));
            }

            return resourceValue;
        }
    }

    /// <summary>
    /// Resource module base. All resource module assemblies should inherit from
    /// this base class.
    /// </summary>
    public abstract class CoreResourceModuleBase
    {
        /// <summary>
        /// This method should call ResourceLocatorService register method
        /// </summary>
        /// <param name="resourceManagerService">Resource locator object</param>
        public abstract void RegisterResourceManager(CoreResourceLocator resourceManagerService);
    }

    /// <summary>
    /// This attribute qualifies a class
    /// to be considered for resource location
    /// by <see cref="CoreResourceLocator"/> class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CoreResourcesAttribute : Attribute { }
}
