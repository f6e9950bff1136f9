/*
 * Key strings used with the folder browser, held as const fields, each value equal to its constant
 * name.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for QSKeys
    /// </summary>
    public struct FolderBrowserConstants
    {
        public const string CurrentPath = "CurrentPath";
        /// <summary>
        /// Comma spearted document URL like relativepath/05242012400156.xlsx,relativepath/05242012400156-1.xlsx
        /// </summary>
        public const string DocumentsInfo = "DocumentsInfo";
        /// <summary>
        /// Holds the key text only; the FolderBrowserMode enum in Models is a separate type with
        /// FileFolder 0 and Folder 1.
        /// </summary>
        public const string FolderBrowserMode = "FolderBrowserMode";
        public const string ParentPath = "ParentPath";
        
        public const string LibraryFileType = "LibraryFileType";
        public const string FileName = "FileName";
        public const string FileExtension = "FileExtension";
        public const string AddExistingSupportingDocs = "AddExistingSupportingDocs";
        public const string FileType = "FileType";
        public const string IsSubmit = "IsSubmit";

        /// <summary>
        /// Same value as FileProperties.SolutionId.
        /// </summary>
        public const string SolutionId = "SolutionId";
    }
}
