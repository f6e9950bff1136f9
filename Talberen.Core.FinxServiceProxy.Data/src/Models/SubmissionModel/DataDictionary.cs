/*
 * A data dictionary submission item, adding an SAP system and client, a numeric dictionary type,
 * connection name and version to BaseItem.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public class DataDictionary : BaseItem
    {
        public string SAPClient { get; set; }

        public string SAPSystemID { get; set; }

        public int DictionaryType { get; set; }

        public string ConnectionName { get; set; }

        public string Version { get; set; }
    }
}
