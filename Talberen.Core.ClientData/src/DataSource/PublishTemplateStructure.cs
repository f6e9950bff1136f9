namespace Talberen.Core.ClientData.DataSource
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Linq;

    /// <summary>
    /// Provides Publish Template Structure.
    /// </summary>
    public class PublishTemplateStructure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PublishTemplateStructure" /> class.
        /// </summary>
        public PublishTemplateStructure()
        {
            // The constructor makes the string fields empty rather than null. ScriptName,
            // SolutionType, WorkbookStructurePassword and LibraryId stay null, and so do the
            // dictionaries and lists.
            this.ExcelFileName = string.Empty;
            this.ScriptStream = string.Empty;
            this.ScriptPublishName = string.Empty;
            this.ServerscriptLocation = string.Empty;
            this.SheetName = string.Empty;
            this.RepositoryID = string.Empty;
            this.ServerFileGuid = string.Empty;
            this.DataTemplateVersion = string.Empty;
            this.ScriptVersion = string.Empty;
        }

        /// <summary>
        /// Gets or sets the Excel filename.
        /// </summary>
        /// <value>
        /// The Excel file name.
        /// </value>
        public string ExcelFileName { get; set; }

        /// <summary>
        /// Gets or sets the file type.
        /// </summary>
        /// <value>The file type.</value>
        public FileType FileType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [over write header].
        /// </summary>
        /// <value><c>true</c> if [over write header]; otherwise, <c>false</c>.</value>
        public bool OverWriteHeader { get; set; }

        /// <summary>
        /// Gets or sets the script doc.
        /// </summary>
        /// <value>The script doc.</value>
        public XDocument ScriptDoc { get; set; }

        /// <summary>
        /// Gets or sets the name of the script publish.
        /// </summary>
        /// <value>The name of the script publish.</value>
        public string ScriptPublishName { get; set; }

        /// <summary>
        /// Gets or sets the name of the script.
        /// </summary>
        /// <value>The name of the script.</value>
        public string ScriptName { get; set; }

        /// <summary>
        /// Gets or sets the script stream.
        /// </summary>
        /// <value>The script stream.</value>
        public string ScriptStream { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [sheet lock].
        /// </summary>
        /// <value><c>true</c> if [sheet lock]; otherwise, <c>false</c>.</value>
        public bool SheetLock { get; set; }

        /// <summary>
        /// Gets or sets the serverscript location.
        /// </summary>
        /// <value>The serverscript location.</value>
        public string ServerscriptLocation { get; set; }

        /// <summary>
        /// Gets or sets the name of the sheet.
        /// </summary>
        /// <value>The name of the sheet.</value>
        public string SheetName { get; set; }

        /// <summary>
        /// Gets or sets the server file unique identifier.
        /// </summary>
        /// <value>The server file unique identifier.</value>
        public string ServerFileGuid { get; set; }

        /// <summary>
        /// Gets or sets the repository unique identifier.
        /// </summary>
        /// <value>The repository id.</value>
        public string RepositoryID { get; set; }

        /// <summary>
        /// Gets or sets the data template version.
        /// </summary>
        /// <value>The data template version.</value>
        public string DataTemplateVersion { get; set; }

        /// <summary>
        /// Gets or sets the script version.
        /// </summary>
        /// <value>The script version.</value>
        public string ScriptVersion { get; set; }

        /// <summary>
        /// Gets or sets the link chain info.
        /// </summary>
        /// <value>The link chain info.</value>
        public Dictionary<string, XDocument> LinkChainInfo { get; set; }

        /// <summary>
        /// Gets or sets the information of the script type.
        /// </summary>
        /// <value>The information of the script type.</value>
        public Dictionary<string, string> ScriptTypeInfo { get; set; }

        /// <summary>
        /// Gets or sets the multi script info.
        /// </summary>
        /// <value>The multi script info.</value>
        public Dictionary<string, XDocument> MultiScriptInfo { get; set; }

        /// <summary>
        /// Gets or sets the type of the solution.
        /// </summary>
        /// <value>
        /// The type of the solution.
        /// </value>
        public string SolutionType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [overwrite sheet] .
        /// </summary>
        /// <value><c>true</c> if [overwrite sheet]; otherwise, <c>false</c>.</value>
        public bool OverWriteSheet { get; set; }

        /// <summary>
        /// Gets or sets the existing publised script.
        /// </summary>
        /// <value>The existing published script.</value>
        public List<XElement> ExistingPublishedScript { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is write header item headers applied.
        /// </summary>
        /// <value><c>true</c> if this instance is write header item headers applied; otherwise, <c>false</c>.</value>
        public bool IsWriteHeaderItemHeadersApplied { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is write line item headers applied.
        /// </summary>
        /// <value><c>true</c> if this instance is write line item headers applied; otherwise, <c>false</c>.</value>
        public bool IsWriteLineItemHeadersApplied { get; set; }

        /// <summary>
        /// Gets or Sets a value indicating whether Line item contains in header amount Line.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is Line item contains in header amount line; otherwise, <c>false</c>.
        /// </value>
        public bool IsFirstLineItemContainsHeaderAmountLine { get; set; }

        /// <summary>
        /// Gets or sets the workbook structure password.
        /// </summary>
        /// <value>The workbook structure password.</value>
        public string WorkbookStructurePassword { get; set; }

        /// <summary>
        /// Gets or sets the association library id.
        /// </summary>
        /// <value>The association library id.</value>
        public string LibraryId { get; set; }

        /// <summary>
        /// Reset File Type of template
        /// </summary>
        public void ResetFileType(string scriptType)
        {
            // A null or empty script type leaves FileType unchanged.
            if (!string.IsNullOrEmpty(scriptType))
            {
                switch (scriptType)
                {
                    case "SapUpload":
                        FileType = FileType.Txr;
                        break;
                    case "SapDownload":
                        FileType = FileType.Qsq;
                        break;
                    // Any script type other than the two known names maps to Txr, the same as
                    // "SapUpload". Rfq is never set here.
                    default:
                        FileType = FileType.Txr;
                        break;
                }
            }
        }

        #region Const
        /// <summary>
        /// The file type tag
        /// </summary>
        public const string FileTypeTag = "FileType";

        /// <summary>
        /// The start cell
        /// </summary>
        public const string StartCell = "StartCell";

        /// <summary>
        /// The split length
        /// </summary>
        public const string SplitLength = "SplitLength";

        /// <summary>
        /// The linked script information tag
        /// </summary>
        public const string LinkedScriptInfoTag = "LinkedScriptInfo";

        /// <summary>
        /// The chain information tag
        /// </summary>
        public const string ChainInfoTag = "ChainInfo";

        /// <summary>
        /// The chain link
        /// </summary>
        public const string ChainLink = "ChainLink";

        /// <summary>
        /// The lock sheet tag
        /// </summary>
        public const string LockSheetTag = "LockSheet";

        /// <summary>
        /// The master XML
        /// </summary>
        public const string MasterXML = "MasterStudioXml";

        /// <summary>
        /// The name tag
        /// </summary>
        public const string NameTag = "Name";

        /// <summary>
        /// The over write headers tag
        /// </summary>
        public const string OverWriteHeadersTag = "OverWriteHeaders";

        /// <summary>
        /// The script document tag
        /// </summary>
        public const string ScriptDocTag = "ScriptDoc";

        /// <summary>
        /// The script information tag
        /// </summary>
        public const string ScriptInfoTag = "ScriptInfo";

        /// <summary>
        /// The sheet name tag
        /// </summary>
        public const string SheetNameTag = "SheetName";

        /// <summary>
        /// The script name tag
        /// </summary>
        public const string ScriptNameTag = "ScriptName";

        /// <summary>
        /// The talberen studio X document
        /// </summary>
        public const string TalberenStudioMasterXDoc = "TalberenStudioMaster";

        /// <summary>
        /// The path associated
        /// </summary>
        public const string ServerscriptPath = "ServerscriptPath";

        /// <summary>
        /// The server file unique identifier tag
        /// </summary>
        public const string ServerFileGuidTag = "ServerFileGuid";

        /// <summary>
        /// The repository identifier tag
        /// </summary>
        public const string RepositoryIDTag = "RepositoryID";

        /// <summary>
        /// The data template version tag
        /// </summary>
        public const string DataTemplateVersionTag = "DataTemplateVersionTag";

        /// <summary>
        /// The script version tag
        /// </summary>
        public const string ScriptVersionTag = "ScriptVersionTag";

        /// <summary>
        /// The multi script information tag
        /// </summary>
        public const string MultiScriptInfoTag = "MultiScriptInfo";

        /// <summary>
        /// The multi information tag
        /// </summary>
        public const string MultiInfoTag = "MultiInfo";

        /// <summary>
        /// The multi link
        /// </summary>
        public const string MultiLink = "MultiLink";

        /// <summary>
        /// The row number tag
        /// </summary>
        public const string RowNumber = "RowNumber";

        /// <summary>
        /// The solution type tag
        /// </summary>
        public const string SolutionTypeTag = "SolutionType";

        /// <summary>
        /// The sap script type tag
        /// </summary>
        public const string SAPScriptTypeTag = "SAPScriptType";

        /// <summary>
        /// The library identifier tag
        /// </summary>
        public const string LibraryIdTag = "LibraryId";
        #endregion
    }
}
