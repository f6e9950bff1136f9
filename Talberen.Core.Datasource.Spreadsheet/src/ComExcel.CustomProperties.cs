/*
 * Reads workbook data through late-bound COM calls on the mobjWorkbook field: one method maps each
 * sheet name to its "JES" custom property value, for all sheets or one named sheet, and the other
 * returns the workbook's CustomXMLParts collection untyped.
 */
using System;
using System.Collections.Generic;
using Talberen.Common.Logging;
using DocumentFormat.OpenXml.Packaging;
using System.Drawing.Imaging;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientUtility;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// To get the JES custom property value of the sheets.
        /// </summary>
        /// <param name="sheetname">Sheet where custom properties are stored</param>
        /// <returns>custom properties value</returns>
        public Dictionary<string, string> GetExcelWorkBookCustomPropertyValue(string strJES,string sheetname = null)
        {
            TalberenLogger.Instance.LogDebug("Inside Method GetActiveSheetCustomPropertyValue ");
            Dictionary<string, string> dctSheetCustomVal = new Dictionary<string, string>();
            try 
            { 
                foreach (dynamic objWorkBookSheet in this.mobjWorkbook.Sheets)
                {
                    // A null sheetname scans every sheet; otherwise only a sheet whose name equals
                    // it exactly is read.
                    bool flag = sheetname == null || objWorkBookSheet.Name.Equals(sheetname);
                    if (flag)
                    {
                        foreach (dynamic objWorkBookSheetCp in objWorkBookSheet.CustomProperties)
                        {
                            // Null entries or values are skipped, so a valueless "JES" property
                            // leaves its sheet out.
                            if (objWorkBookSheetCp != null && objWorkBookSheetCp.Value != null && objWorkBookSheetCp.Name.Equals("JES"))
                            {
                                dctSheetCustomVal.Add(objWorkBookSheet.Name, objWorkBookSheetCp.Value.ToString());
                                // Only the first "JES" property per sheet is kept.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // An exception ends the scan, but entries gathered before it are still returned.
                TalberenLogger.Instance.LogWarning("Exception in getting custom property of sheet", err);
            }
            return dctSheetCustomVal;
        }

        /// <summary>
        /// To get the custom xml properties
        /// </summary>
        /// <returns>custom xml properties value</returns>
        public object GetCustomXmlProperties() 
        {
            // Callers receive the raw COM collection and must read it late-bound.
            dynamic objXmlPart = this.mobjWorkbook.CustomXMLParts;
            return objXmlPart;
        }
    }
}
