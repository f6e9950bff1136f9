/*
 * Key names for submission data as const strings, and every value equals its constant name. Most
 * are PascalCase, while DESTINATION and NEWDOC are upper case and Scriptinfo lower-cases its
 * second word.
 */
using System;


namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// Submission Constants
    /// </summary>
    public struct SubmissionConstants
    {
        public const string AbsoluteFilePath = "AbsoluteFilePath";
        public const string CentralDestination = "CentralDestination";
        public const string DataTemplateInfo = "DataTemplateInfo";
        /// <summary>
        /// Distinct from CentralDestination above and from FileProperties.FileDestination, which
        /// holds FILEDESTINATION.
        /// </summary>
        public const string DESTINATION = "DESTINATION";
        public const string DocAbsolutePath = "DocAbsolutePath";
        /// <summary>
        /// FileID, with a capital D, differs from FileProperties.FileId, whose value is FILEID.
        /// </summary>
        public const string FileID = "FileID";
        public const string FileInfo = "FileInfo";
        /// <summary>
        /// Same value as FolderBrowserConstants.FileName.
        /// </summary>
        public const string FileName = "FileName";
        public const string InputFile = "InputFile";
        public const string InputFilesInfo = "InputFilesInfo";
        public const string NEWDOC = "NEWDOC";
        public const string ScriptFile = "ScriptFile";
        public const string Scriptinfo = "Scriptinfo";
        public const string ScriptName = "ScriptName";
        public const string Scripts = "Scripts";
        public const string SheetName = "SheetName";
        public const string SupportingDoc = "SupportingDoc";
        public const string SupportingDocInfo = "SupportingDocInfo";
        public const string SystemUsage = "SystemUsage";
        public const string TablesUsed = "TablesUsed";
        public const string TemplateName = "TemplateName";
        /// <summary>
        /// Type also appears in UserDefaultsConstants with the same value.
        /// </summary>
        public const string Type = "Type";
        public const string Version = "Version";
    }
}
