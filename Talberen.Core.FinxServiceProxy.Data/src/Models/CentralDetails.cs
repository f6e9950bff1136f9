/*
 * Describes a script-file publish. The abstract CentralDetails holds script, template, data file,
 * supporting-document and input-file locations plus posting and attachment flags, and
 * InputFilesInfo describes one input file. Being abstract, CentralDetails is only created through
 * derived types. Its members are plain auto-properties, except DoesScriptFileExists and
 * DoesSupportingDocExists, whose fields default to true.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public abstract class CentralDetails
    {
        /// <summary>
        /// Starts null; no list is created here, so callers must assign one before adding entries.
        /// </summary>
        public List<InputFilesInfo> InputFiles { get; set; }
        public string ScriptFileName { get; set; }
        public string ScriptFileVersion { get; set; }
        public string ScriptFileDestination { get; set; }
        public string ScriptFileDescription { get; set; }
        public string ScriptFileParentPath { get; set; }
        public string TemplateFileName { get; set; }
        public string SheetName { get; set; }
        public bool IsSheetLocked { get; set; }
        public string DataSourceType { get; set; }
        public string DataTemplateCentralDestination { get; set; }
        public string DataTemplateParentPath { get; set; }
        public string DataFileCentralDestination { get; set; }
        public string DataFileParentPath { get; set; }
        public string SupportingDocumentCentralDestination { get; set; }
        public string SupportingDocsParentPath { get; set; }
        public string InputDocumentCentralDestination { get; set; }
        public bool Autopost { get; set; }
        public bool SystemPost { get; set; }
        public string Client { get; set; }
        public string SAPSystemID { get; set; }
        public bool FileAsAttachment { get; set; }

        /// <summary>
        /// Store the Script file existing or not
        /// </summary>
        public bool DoesScriptFileExists
        {
            get { return doesScriptFileExists; }
            set { doesScriptFileExists = value; }
        }
        /// <summary>
        /// Defaults to true rather than false, so a new object reports the script file as existing
        /// until a caller clears the flag.
        /// </summary>
        private bool doesScriptFileExists = true;

        /// <summary>
        /// Store the supporting doc existing or not
        /// </summary>
        public bool DoesSupportingDocExists
        {
            get { return doesSupportingDocExists; }
            set { doesSupportingDocExists = value; }
        }
        /// <summary>
        /// Also defaults to true, like doesScriptFileExists.
        /// </summary>
        private bool doesSupportingDocExists = true;

        /// <summary>
        /// Stores name of the connection
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Stores the name of server displayed
        /// </summary>
        public string ServerDisplayName { get; set; }
        /// <summary>
        /// Contains the latest information about the action been performed on the file.
        /// </summary>
        public PublishAction ActionPerformed { get; set; }
    }
    /// <summary>
    /// Groups a file name with Script and Field strings; all three start null.
    /// </summary>
    public class InputFilesInfo
    {
         public string FileName { get; set; }
         public string Script { get; set; }
         public string Field { get; set; }
    }
}
