/*
 * Manages a solution's query scripts. Each script has an entry in a collection and a file copy in
 * the query scripts directory. Adding, updating and deleting change the directory and mark the
 * model dirty, and adding and deleting also change the collection. Opening works on a temporary
 * copy, and export copies a stored file out. Only files with a .qsq extension, in any letter case,
 * are accepted. QueryScriptsDirectory must be set before any file operation, because every path is
 * built from it.
 */
namespace Talberen.Solution
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using MelriTro.Solution;

    using System.Xml.Serialization;

    public class QueryScriptModel
    {
        private QueryScriptsCollection _queryScripts = null;
        private string _queryScriptsDirectory = string.Empty;
        /// <summary>
        /// Set by add, update and delete, and never cleared here.
        /// </summary>
        private bool _isModelDirty = false;

        public QueryScriptModel()
        {
            _queryScripts = new QueryScriptsCollection();
        }

        public QueryScriptModel(string pqueryScriptsDirectory):this()
        {
            _queryScriptsDirectory = pqueryScriptsDirectory;
            // Debug.Assert runs only in debug builds, so release builds accept a null or missing
            // directory here.
            Debug.Assert(_queryScriptsDirectory != null, "Query scripts directory cannot be null.");
            Debug.Assert(new DirectoryInfo(_queryScriptsDirectory).Exists, "Query scripts directory must exist.");
        }

        public List<QueryScript> QueryScripts
        {
            get { return _queryScripts.Scripts; }
        }

        [XmlIgnore]
        public string QueryScriptsDirectory
        {
            get { return _queryScriptsDirectory; }
            set { _queryScriptsDirectory = value; }
        }

        [XmlIgnore]
        public bool IsModelDirty
        {
            set { _isModelDirty = value;  }
            get { return _isModelDirty; }
        }

        /// <summary>
        /// A wrong extension throws before anything is touched. The entry is created from the
        /// copied path inside the scripts directory, not from the source path.
        /// </summary>
        public ITalberenScript AddScript(string filePath)
        {
            // Validate file extension. 
            bool validFile = this.ValidateScriptName(filePath);
            if (validFile)
            {
                // Duplicates are rejected before the file is copied, so an existing script is
                // not overwritten.
                if (_queryScripts.IsDuplicateScript(Path.GetFileName(filePath)))
                {
                    throw new Exception("Unable to add script. \nError: Duplicate Script name.");
                }
                // Overwrites any file of the same name already in the directory.
                string copiedFilePath = this.CopyFile(filePath);
                ITalberenScript script = _queryScripts.AddScript(copiedFilePath);
                IsModelDirty = true;
                return script;
            }
            else
            {
                throw new Exception("Error: The selected file is not a QUERY Script.");
            }
        }

        /// <summary>
        /// Overwrites the stored copy of an existing script, keeping its entry as it is. A file
        /// with a wrong extension is ignored and null is returned. A valid name with no matching
        /// script throws.
        /// </summary>
        public ITalberenScript UpdateScript(string filePath)
        {
            // Validate file extension. 
            bool validFile = this.ValidateScriptName(filePath);
            ITalberenScript script = null;
           
            if (validFile)
            {
                 script = _queryScripts.GetScriptByName(Path.GetFileName(filePath));
                if (script != null)
                {
                    this.CopyFile(filePath);
                    IsModelDirty = true;

                }
                else
                {
                    throw new Exception("Unable to ovewrite script. Script does not exist in the solution.");
                }

            }
            return script;
        }

        public void Open (string fileName)
        {
            //copy file first to a temp directory, then open it
            string sourceFilePath = System.IO.Path.Combine(_queryScriptsDirectory, fileName);
            if (System.IO.File.Exists(sourceFilePath))
            {
                // The temp path ends with a separator, so appending "Scripts" names a folder
                // inside it. CreateDirectory does nothing if that folder already exists.
                string destinationFilePath = System.IO.Path.GetTempPath();
                DirectoryInfo directory = Directory.CreateDirectory(destinationFilePath + "Scripts");
                string tempFilePath = Path.Combine(directory.FullName, fileName);
                // Overwrites any earlier temp copy. Edits made to the opened copy do not reach the
                // stored script.
                System.IO.File.Copy(sourceFilePath, tempFilePath, true);
                var processStartInfo = new System.Diagnostics.ProcessStartInfo(tempFilePath);
                System.Diagnostics.Process.Start(processStartInfo);

            }
            else
            {
                throw new Exception("The file- '" + fileName + "' was not found.");
            }
        }

        /// <summary>
        /// Throws when the file is missing and leaves the entry in place. Otherwise it deletes the
        /// file and returns whether the collection held an entry of that name.
        /// </summary>
        public bool Delete(string fileName)
        {
            string sourceFilePath = System.IO.Path.Combine(_queryScriptsDirectory, fileName);
            if (System.IO.File.Exists(sourceFilePath))
            {
                File.Delete(Path.Combine(_queryScriptsDirectory, fileName));
                bool result = _queryScripts.RemoveScript(fileName);
                IsModelDirty = true;
                return result;
            }
            else
            {
                throw new Exception("The file- '" + fileName + "' was not found.");
            }
        }

        /// <summary>
        /// Copies the stored script named filename to destination, overwriting any file there. Only
        /// the destination's extension is checked.
        /// </summary>
        public void Export(string destination, string filename)
        {
            if (this.ValidateScriptName(destination))
            {
                File.Copy(Path.Combine(_queryScriptsDirectory, filename), destination, true);
            }
            else
            {
                throw new Exception("Extension of file- '" + Path.GetFileName(destination) + "' is not valid.");
            }
        }

        public ITalberenScript GetScriptByName(string scriptName)
        {
            return _queryScripts.GetScriptByName(scriptName);
        }

        public bool IsDuplicateScript(string scriptName)
        {
            return _queryScripts.IsDuplicateScript(scriptName);
        }

        private bool ValidateScriptName(string filename)
        {
            bool result = false;
            string extension = Path.GetExtension(filename);
            string generatedExtension = ".qsq";

            // For "Report.QSQ", the extension ".QSQ" matches. "report.qsq.bak" has the extension
            // ".bak" and fails.
            result = String.Equals(extension, generatedExtension, StringComparison.InvariantCultureIgnoreCase);

            return result;
        }

        /// <summary>
        /// Keeps only the file name, so a source in any folder lands directly in the scripts
        /// directory.
        /// </summary>
        private string CopyFile(string source)
        {
            string filename = Path.GetFileName(source);
            string destination = Path.Combine(_queryScriptsDirectory, filename);
            File.Copy(source, destination, true);
            return destination;

        }
    }
}
