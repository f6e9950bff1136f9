/*
 * Gives each library kind a fixed explicit number, so the numbers, not declaration order, carry
 * the meaning.
 */
namespace MelriTro.SharedInfra.Constant
{
    // This enum MUST match the LibraryType entries in the data to work properly
    public enum LibraryType
    {
        All = 0,
        Transaction = 1,
        Query = 2,
        /// <summary>
        /// Listed before DataFile (4) but worth 10, so sort by value, not position.
        /// </summary>
        FormSolution = 10,
        DataFile = 4,
        ReferenceData = 12,
        ExcelSolution = 11,
        DataDictionary = 9,
        SolutionDataset = 13,
        DataTemplate = 3,
        SupportingDocument = 5,
        InputFile = 6,
        /// <summary>
        /// A second range starts at 101; 113 and 116 have no member, as do 7 and 8 below.
        /// </summary>
        Scripts = 101,
        Solutions = 102,
        SolutionsLibrary = 103,
        Templates = 104,
        PersonalUse = 105,
        TransactionWorkflow = 106,
        OneClickTask = 107,
        AutomationScriptTask = 108,
        DataFileTask = 109,
        Validations = 110,
        ValidationFolders = 111,
        ScriptFolders = 112,
        Libraries = 114,
        ProcessCaptureDrafts = 115,
        SharePoint = 117,
        Task = 118,
        TaskLibrary = 119
    }
}
