/*
 * Two helper types for form processing. FormPackagerResults tracks the files produced for a form
 * package: a main file, an optional temporary directory and optional attachment paths. It also
 * removes those files from disk, both through Dispose and when the MainFile setter replaces the
 * old path, so callers should read or copy the files before either runs. FormDataImpl implements
 * IWFVariables, and its answers do not depend on the identifiers and context passed to its
 * constructor. FormDataImpl logs through a NullLogger, so its debug and error calls write nothing.
 */
using System;
using System.Collections;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF
{
    /// <summary>
    /// Holds paths only and never creates files, but the files it names are deleted by Dispose and
    /// by the MainFile setter.
    /// </summary>
    public class FormPackagerResults
    {
        private string mainFile = null;
        private string temporaryDirectory = null;
        private string[] attachments = null;

        public FormPackagerResults(string theMainFile)
        {
            mainFile = theMainFile;
        }

        public FormPackagerResults(string theMainFile, string theTemporaryDirectory)
        {
            mainFile = theMainFile;
            temporaryDirectory = theTemporaryDirectory;
        }

        /// <summary>
        /// Fields left out by the shorter constructors stay null, which GetAllFiles, Dispose and
        /// ToString treat as absent.
        /// </summary>
        public FormPackagerResults(string theMainFile, string theTemporaryDirectory, string[] theAttachments)
        {
            mainFile = theMainFile;
            temporaryDirectory = theTemporaryDirectory;
            attachments = theAttachments;
        }


        /// <summary>
        /// Deletes the main file and each attachment that still exists, then the temporary
        /// directory. Paths that are already gone are skipped, so a second call deletes nothing
        /// more.
        /// </summary>
        public void Dispose()
        {
            IList files = GetAllFiles();
            foreach (string file in files)
            {
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
            }
            // The directory is removed recursively, so every file inside it goes too, including
            // files not listed as attachments.
            if (temporaryDirectory != null)
            {
                if (System.IO.Directory.Exists(temporaryDirectory))
                {
                    System.IO.Directory.Delete(temporaryDirectory, true);
                }
            }
        }


        /// <summary>
        /// Example: main file "a.xml", directory "tmp" and attachments {"b","c"} give "Main File:
        /// a.xml, Temporary Directory: tmp, Attachments: b c " with a trailing space.
        /// </summary>
        public override String ToString()
        {
            System.IO.StringWriter writer = new System.IO.StringWriter();

            writer.Write("Main File: ");
            writer.Write(mainFile);
            if (temporaryDirectory != null)
            {
                writer.Write(", Temporary Directory: ");
                writer.Write(temporaryDirectory);
            }
            if (attachments != null)
            {
                writer.Write(", Attachments: ");
                foreach (string a in attachments)
                {
                    writer.Write(a);
                    writer.Write(" ");
                }
            }

            // Closing a StringWriter keeps the text it has collected, so ToString below still
            // returns everything written.
            writer.Close();

            return writer.ToString();
        }

        /// <summary>
        /// Builds a new list on each call, with the main file first and then the attachments in
        /// array order. The temporary directory is not included; Dispose removes it separately.
        /// </summary>
        public IList GetAllFiles()
        {
            ArrayList retVal = new ArrayList();
            if (mainFile != null)
            {
                retVal.Add(mainFile);
            }
            if (attachments != null)
            {
                for (int i=0; i < attachments.Length; i++)
                {
                    retVal.Add(attachments[i]);
                }
            }
            
            return retVal;
        }

        #region getters and setters
        public string MainFile
        {
            set
            {
                // Deletes the file at the previous path from disk before storing the new value, so
                // assigning the current path again also removes that file.
                if (mainFile != null)
                {
                    if (System.IO.File.Exists(mainFile))
                    {
                        System.IO.File.Delete(mainFile);
                    }
                }
                mainFile = value;

            }
            get
            {
                return mainFile;
            }
        }

        public string[] Attachments
        {
            // Returns the held array itself, so changing its elements changes which files Dispose
            // deletes.
            get
            {
                return attachments;
            }
        }

        #endregion

    }
}

namespace MelriTro.WF
{
    /// <summary>
    /// Every IWFVariables query here returns a fixed value whatever its arguments: null, false, 0,
    /// an empty string or an empty array.
    /// </summary>
    public class FormDataImpl : IWFVariables
    {
        /// <summary>
        /// NullLogger.Instance discards all messages and reports every level as disabled, so the
        /// IsEnabled blocks below are skipped.
        /// </summary>
        private static readonly ILogger<FormDataImpl> logger = NullLogger<FormDataImpl>.Instance;
        private Guid TeamspaceId;
        private Guid TenantId;
        private Guid documentLibraryGuid;
        private Guid documentid;
        private WFContext context;

        public FormDataImpl(Guid TeamspaceId, Guid TenantId, Guid theDocumentLibraryGuid, Guid documentid, WFContext theContext)
        {
            this.TeamspaceId = TeamspaceId;
            this.TenantId = TenantId;
            this.documentid = documentid;
            documentLibraryGuid = theDocumentLibraryGuid;
            context = theContext;
        }


        public object[] getVariables(String varName)
        {
            return new object[] { };
        }


        /// <summary>
        /// Delegates to the three-argument getVariable, so it also returns null.
        /// </summary>
        public object GetNativeVariable(Guid theReferenceId,
                                        Guid itemId,
                                        string theVarName)
        {
            return getVariable(theReferenceId, itemId, theVarName);
        }

        /// <summary>
        /// Logs the reference and the name at debug level, then returns null.
        /// </summary>
        public object getVariable(Guid referenceID, Guid itemId, string varName)
        {
            logger.LogDebug("Entering");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Reference ID: {0}", referenceID);
                logger.LogDebug("Variable name: {0}", varName);
            }

            object retVal = null;
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", retVal);
            }

            logger.LogDebug("Exiting");

            return retVal;
        }

        /// <summary>
        /// Logs the reference, name and value at debug level without storing the value, so a later
        /// getVariable still returns null.
        /// </summary>
        public void setVariable(String referenceID, String varName, object val)
        {
            logger.LogDebug("Entering");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Reference ID: {0}", referenceID);
                logger.LogDebug("Variable Name: {0}", varName);
                logger.LogDebug("Value: {0}", val);
            }

            try
            {
            }
            catch (Exception e)
            {
                logger.LogError("Exception thrown: {0}", e.ToString());
                throw;
            }

            logger.LogDebug("Exiting");
        }

        public object GetNativeVariable(String varName)
        {
            return null;
        }

        public object getVariable(String varName)
        {
            return null;
        }

        public void setVariable(string varName, object val)
        {
        }

        public IWFVariables getSubVariableInt()
        {
            return null;
        }

        public bool isApproved(string activityName)
        {
            return false;
        }

        public bool isExplicitlyApproved(string activityname)
        {
            return false;
        }

        public bool isAutoApproved(string activityname)
        {
            return false;
        }

        public bool isRejected(string activityName)
        {
            return false;
        }

        public bool inRole(string swimLane, string roleName)
        {
            return false;
        }

        public bool IsAssignmentValid(string theSwimLane)
        {
            return false;
        }

        public string SwimlaneParticipants(string theSwimlane)
        {
            return string.Empty;
        }

        public int getApprovedVotes(string activityName)
        {
            return 0;
        }

        public int getRejectedVotes(string activityName)
        {
            return 0;
        }

    }


}
