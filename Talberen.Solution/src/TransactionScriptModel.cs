using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Talberen.Solution
{
    /// <summary>
    /// Tracks the transaction scripts copied into one solution directory and records in
    /// IsModelDirty when the model needs saving.
    /// </summary>
    public class TransactionScriptModel
    {
        #region "Properties"

        /// <summary>
        /// Contains list of scripts present in TransactionScripts folder and
        /// their metadata.
        /// </summary>
        private TransactionScriptsCollection _transactionScripts = null;

        /// <summary>
        /// Stores the fully qualified directory path.
        /// For example: c:\Documents and Settings\user\Application Data\Talberen\SolutionID\TransactionScripts.
        /// </summary>
        private string _transactionScriptsDirectory = string.Empty;

        /// <summary>
        /// Returns a list of TRANSACTION scripts present in the solution.
        /// TransactionScript.ScriptName, 
        /// TransactionScript.WebServiceName, 
        /// TransactionScript.WebServiceDescription, 
        /// TransactionScript.WsdlUrl and 
        /// TransactionScript.RePublish are properties of a TRANSACTION script.
        /// </summary>
        public List<TransactionScript> TransactionScripts
        {
            get 
            {
                return _transactionScripts.Scripts;
            }
        }

        /// <summary>
        /// Gets or sets the fully qualified path of the directory that contains
        /// TRANSACTION scripts present in the solution.
        /// </summary>
        [XmlIgnore]
        public string TransactionScriptsDirectory
        {
            get 
            {
                return _transactionScriptsDirectory;
            }
            set 
            {
                _transactionScriptsDirectory = value;
            }
        }

        /// <summary>
        /// Indicates whether Solution Model has changed and needs to be saved.
        /// This property is set only by functions inside this class.
        /// </summary>
        private bool _isModelDirty = false;

        /// <summary>
        /// Gets whether the model has changed and Solution Model needs to be saved.
        /// </summary>
        [XmlIgnore]
        public bool IsModelDirty
        {
            get
            {
                return _isModelDirty;
            }
            set
            {
                _isModelDirty = value;
            }
        }

        #endregion

        #region "Constructor"

        public TransactionScriptModel()
        {
            _transactionScripts = new TransactionScriptsCollection();
        }

        public TransactionScriptModel(string ptransactionScriptsDirectory)
        {
            _transactionScriptsDirectory = ptransactionScriptsDirectory;

            // These checks run only in Debug builds. Release builds accept a missing or null
            // directory without complaint.
            System.Diagnostics.Debug.Assert(_transactionScriptsDirectory != null, "Transaction scripts directory cannot be null.");
            System.Diagnostics.Debug.Assert(new DirectoryInfo(_transactionScriptsDirectory).Exists, "Transaction scripts directory must exist.");
            
            _transactionScripts = new TransactionScriptsCollection();
        }

        #endregion

        #region "Methods"

        public ITalberenScript AddScript(string filePath)
        {
            bool pass = ValidateScriptName(filePath);
            if (pass)
            {
                // Duplicates are rejected before the file is copied, so an existing script is
                // not overwritten.
                if (_transactionScripts.IsDuplicateScript(Path.GetFileName(filePath)))
                {
                    throw new Exception("Unable to add script. \nError: Duplicate Script name.");
                }
                string fileName = this.CopyFile(filePath);
                // The full destination path is passed, and TransactionScript keeps only its file
                // name.
                ITalberenScript output = _transactionScripts.AddScript(fileName);
                this.IsModelDirty = true;

                return output;
            }
            else
            {
                throw new Exception("Error: The selected file is not a TRANSACTION Script.");
            }
        }

        public ITalberenScript UpdateScript(string filePath)
        {
            // A non-.txr path returns null without throwing, unlike AddScript.
            bool pass = this.ValidateScriptName(filePath);
            ITalberenScript script = null;
            if (pass)
            {
                script = _transactionScripts.GetScriptByName(Path.GetFileName(filePath));
                if (script != null)
                {
                    // Overwrites only the file. The script's metadata is left unchanged.
                    this.CopyFile(filePath);
                    this.IsModelDirty = true;
                }
                else
                {
                    throw new Exception("Unable to ovewrite script. Script does not exist in the solution.");
                }
            }
            return script;
        }

        /// <summary>
        /// Opens a temporary copy of the TRANSACTION script from the TransactionScripts 
        /// directory in the default application.
        /// </summary>
        /// <param name="fileName">Script name</param>
        public void Open(string fileName)
        {
            // Ensure that TRANSACTION script exists in TransactionScripts directory.
            string sourceFilePath = Path.Combine(_transactionScriptsDirectory, fileName);
            if (File.Exists(sourceFilePath))
            {
                string tempFolderPath = System.IO.Path.GetTempPath();
                // CreateDirectory returns the existing directory if it is already there.
                // GetTempPath ends in a separator, so plain concatenation gives
                // "...\Temp\Scripts".
                DirectoryInfo diTempFolder = Directory.CreateDirectory(tempFolderPath + "Scripts");

                // Copy TRANSACTION Script to working directory.
                string workingFilePath = Path.Combine(diTempFolder.FullName, fileName);
                // Edits in the opened program change only the temporary copy, never the solution's
                // file.
                File.Copy(sourceFilePath, workingFilePath, true);

                // Open TRANSACTION Script contained in working directory.
                System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo(workingFilePath);
                System.Diagnostics.Process.Start(pInfo);
            }
            else
            {
                throw new Exception("The file- '" + fileName + "' was not found.");
            }
        }

        /// <summary>
        /// Deletes the TRANSACTION script from the TransactionScripts 
        /// directory and from the solution.
        /// </summary>
        /// <param name="fileName">Script name</param>
        public bool Delete(string fileName)
        {
            // Ensure that TRANSACTION script exists in TransactionScripts directory.
            string sourceFilePath = Path.Combine(_transactionScriptsDirectory, fileName);
            if (File.Exists(sourceFilePath))
            {
                // The file is deleted before the entry is removed. The model is marked dirty even
                // when no entry matched.
                File.Delete(sourceFilePath);
                bool found = _transactionScripts.RemoveScript(fileName);
                this.IsModelDirty = true;
                return found;
            }
            else
            {
                throw new Exception("The file- '" + fileName + "' was not found.");
            }
        }

        /// <summary>
        /// Exports file to destination.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="filename"></param>
        public void Export(string destination, string filename)
        {
            // Only the destination extension is checked. The source name is not checked, and a
            // missing source makes File.Copy throw.
            if (this.ValidateScriptName(destination))
            {
                File.Copy(Path.Combine(_transactionScriptsDirectory, filename), destination, true);
            }
            else
            {
                throw new Exception("Extension of file- '" + Path.GetFileName(destination) + "' is not valid.");
            }
        }

        /// <summary>
        /// Returns TransactionScript class object by script name.
        /// </summary>
        /// <param name="scriptName"></param>
        /// <returns></returns>
        public ITalberenScript GetScriptByName(string scriptName)
        {
            return _transactionScripts.GetScriptByName(scriptName);
        }

        public bool IsDuplicateScript(string scriptName)
        {
            return _transactionScripts.IsDuplicateScript(scriptName);
        }


        #endregion

        #region "Auxiliarry Methods"

        private bool ValidateScriptName(string filename)
        {
            bool pass = false;
            string extension = Path.GetExtension(filename);
            string validExt = ".txr";
            // Only the ".txr" extension is accepted, in any case, so "a.TXR" passes. A null name
            // returns false.
            pass = string.Equals(extension, validExt, StringComparison.InvariantCultureIgnoreCase);
            return pass;
        }

        private string CopyFile(string source)
        {
            string fileName = Path.GetFileName(source);
            string destination = Path.Combine(_transactionScriptsDirectory, fileName);
            // Overwrites a file of the same name in the scripts directory.
            File.Copy(source, destination, true);

            return destination;
        }
        #endregion
    }
}
