using System;
using Talberen.Core.ClientData;
using Talberen.Core.ClientInterfaces;
using DataSource = Talberen.Core.ClientData.DataSource;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Provides a factory for creating instances of IDataSource
    /// </summary>
    public static class ExcelFactory
    {
        /// <summary>
        /// Creates an instances of DataSourceConfig for an Excel with the specified excel configuration
        /// </summary>
        /// <param name="pobjDataSourceConfig">Excel configuration settings for reading and writing Workbook attributes</param>
        /// <param name="pobjDSType">DataSourceType Enum to specify whether to use COM or OLEDB connections</param>
        /// <param name="pobjWorkbook">Instance of DataSource workbook based on DataSourceType</param>
        /// <returns>Returns a reference of IDataSource initialized with the DataSourceConfig</returns>
        public static IDataSource CreateInstance(DataSource.DataSourceConfig pobjDataSourceConfig, DataSourceType pobjDSType, object pobjWorkbook)
        {
            // Picks the implementation for the source type; any unlisted type falls back to
            // ComExcel.
            IDataSource objDataSource = null;

            switch (pobjDSType)
            {
                case DataSourceType.ComExcel :
                    objDataSource = new ComExcel(pobjDataSourceConfig, pobjWorkbook);
                    break;
                case DataSourceType.SpreadSheet:
                    objDataSource = new SpreadSheetGear(pobjDataSourceConfig, pobjWorkbook);
                    break;
                case DataSourceType.CustomComExcel:
                    objDataSource = new CustomComExcel (pobjDataSourceConfig, pobjWorkbook);
                    break;
                default :
                    objDataSource = new ComExcel (pobjDataSourceConfig, pobjWorkbook);
                    break;
            }
            return objDataSource;
        }

        /// <summary>
        /// Unlike CreateInstance, CustomComExcel is not handled here and gets a plain ComExcel.
        /// </summary>
        public static Excel CreateExcelInstance(DataSource.DataSourceConfig pobjDataSourceConfig, DataSourceType pobjDSType, object pobjWorkbook)
        {
            Excel objDataSource = null;

            switch (pobjDSType)
            {
                case DataSourceType.ComExcel :
                    objDataSource = new ComExcel(pobjDataSourceConfig, pobjWorkbook);
                    break;
                case DataSourceType.SpreadSheet:
                    objDataSource = new SpreadSheetGear(pobjDataSourceConfig, pobjWorkbook);
                    break;
                default :
                    objDataSource = new ComExcel (pobjDataSourceConfig, pobjWorkbook);
                    break;
            }
            return objDataSource;
        }
    }
}
