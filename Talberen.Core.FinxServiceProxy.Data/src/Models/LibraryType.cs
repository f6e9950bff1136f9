namespace Talberen.Core.FinxServiceProxy.Data.Models
{

    /// <summary>
    /// The type of library to which a file belongs (Transaction/Query/DataTemplate)
    /// </summary>
    public enum LibraryType
    {
        Transaction = 1,
        Query = 2,
        DataTemplateQuery = 3,
        DataFile = 4,
        SupportingDocument = 5,
        InputFile = 6,
        DataTemplateTransaction = 7,
        CompletedDataFile = 8,
        DataDictionary = 9,
    }
}
