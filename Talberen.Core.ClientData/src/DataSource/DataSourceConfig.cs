/*
 * Plain settings holder for opening and closing a data source: the cell read pattern, a connection
 * object, window visibility after open and before close, culture name, and save-and-close and
 * in-memory flags. It has no logic; callers set and read each value.
 */
namespace Talberen.Core.ClientData.DataSource
{
    using System.Dynamic;
    using Talberen.Core.ClientData.Enums;
    using Talberen.Common.Logging;


    public class DataSourceConfig
    {
        public ReadPattern ObjReadPattern { get; set; }

        public object ConnectionObject { get; set; }

        public Talberen.Core.ClientData.Enums.DataSourceVisibility DataSourceAfterOpenVisibilty { get; set; }

        public bool HideExcelInBackground { get; set; }

        public DataSourceVisibility DataSourceBeforCloseVisibility { get; set; }

        public bool SaveAndCloseDataFile { get; set; }

        public string CultureInfoName { get; set; }

        public bool InMemory { get; set; }

        public bool SavePhysicalFileInMemory { get; set; }
    }
}
