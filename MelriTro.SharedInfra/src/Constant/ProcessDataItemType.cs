/*
 * Item kinds with explicit numbers out of declaration order: DataFile is 4, FormSolution 10,
 * ExcelSolution 11 and ReferenceData 12.
 */
namespace MelriTro.SharedInfra.Constant
{
    public enum ProcessDataItemType
    {
        All = 0,
        Transaction = 1,
        Query = 2,
        FormSolution = 10,
        DataFile = 4,
        ReferenceData = 12,
        ExcelSolution = 11,
        TaskLibrary = 119,
        KnowledgeDoc = 120
    }
}
