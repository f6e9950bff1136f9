/*
 * Property keys for file metadata as const strings, in a mix of upper-case keys, mixed-case names
 * and encoded column names. Copy each value exactly, since the names often differ from their
 * values.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for FileProperties
    /// </summary>
    public struct FileProperties
    {
        /// <summary>
        /// _x0020_ is the XML name encoding of a space, so this value stands for Created By.
        /// </summary>
        public const string CreatedBy = "Created_x0020_By";
        public const string DataFileInformation = "DATAFILEINFORMATION";
        public const string DataFileURL = "DataFileURL";
        public const string DatatemplateGuid = "DatatemplateGuid";
        public const string DataTemplateURL = "DataTemplateURL";
        /// <summary>
        /// Named FileDataProperties but holds CENTRALPROPERTIES. FileId below is FILEID, while
        /// SubmissionConstants.FileID is FileID, a different key.
        /// </summary>
        public const string FileDataProperties = "CENTRALPROPERTIES";
        public const string FileDestination = "FILEDESTINATION";
        public const string FileId = "FILEID";
        public const string FileName = "FILENAME";
        public const string DataFileName = "DATAFILENAME";
        public const string ScriptProperties = "SCRIPTPROP";
        public const string DataFileProperties = "DATAFILETPROP";
        public const string FileStream = "FILESTREAM";
        public const string FileUrl = "FILEURL";
        public const string InputFileInformation = "INPUTFILEINFORMATION";
        public const string ParentGuid = "PARENTGUID";
        public const string RefreshAllDocuments = "REFRESHALLDOCUMENTS";
        /// <summary>
        /// Begins with an underscore, unlike the other keys.
        /// </summary>
        public const string VersionString = "_UIVersionString";
        public const string LockSheetSource = "LockSheetSource";
        public const string ClientData = "ClientData";
        public const string LibraryId = "LibraryId";
        public const string SolutionId = "SolutionId";

        public const string DataItemId = "DataItemId";
    }
}
