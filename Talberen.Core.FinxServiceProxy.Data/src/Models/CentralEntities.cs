/*
 * Holds a data source name, set once by the constructor and exposed read-only; passing null stores
 * null.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class CentralEntities
    {
        private string dataSourceName = string.Empty;

        public CentralEntities(string dataSource)
        {
            dataSourceName = dataSource;
        }

        public string DataSourceName
        {
            get { return dataSourceName; }
        }       
    }
}
