namespace Talberen.Core.Datasource.Spreadsheet {
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using Microsoft.Extensions.Logging;
    using System.Xml.Linq;
    using Talberen.Core;
    using Talberen.Common.Logging;
    using Talberen.Core.ClientUtility.ComRetry;
    using DocumentFormat.OpenXml.Spreadsheet;
    using System.Reflection;
    using SpreadsheetGear;

    public partial class ComExcel : Excel, IDisposable {

        /// <summary>
        /// Stores the XML as a new custom XML part in the workbook and tags the named sheet with
        /// that part's id, so the sheet can later be matched to the part.
        /// </summary>
        public void AddCustomXMLPropertyForSheet(XDocument masterXMLDocument, string sheetname)
        {
            this.SetCustomPropertyValueOfWorkSheet(this.mobjWorkbook.CustomXMLParts.Add(masterXMLDocument.ToString(), Type.Missing).Id, sheetname);
        }

        /// <summary>
        /// Sets the Custom Property of a given Worksheet to the give GUID to uniquely identify the workbook
        /// </summary>
        /// <param name="pstrGUID">It is the GUID to be set as the value of the Custom Property</param>
        /// <param name="pobjWorkSheet">It is the name of the Worksheet the Custom Property of which is to be set with the given GUID</param>
        public void SetCustomPropertyValueOfWorkSheet(string pstrGUID, string pobjWorkSheet)
        {
            try
            {
                // The property is added through the retry wrapper, so a transient COM failure can
                // be retried before it surfaces here.
                ComRetryAction.Action.Execute(() =>
                {
                    (mobjWorkbook.Worksheets as dynamic)[pobjWorkSheet].CustomProperties.Add("JES", pstrGUID);
                });
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and swallowed, so a missing sheet name leaves
                // the sheet untagged without informing the caller.
                Talberen.Common.Logging.TalberenLogger.Instance.LogWarning("Exception in setting custom property", ex);
            }
        }

        public void DeleteCustomProperty(string sheetname)
        {
            try
            {
                // Only the first property named "JES" is deleted; the loop stops there, so any
                // duplicates stay on the sheet.
                foreach (dynamic obj in (System.Collections.IEnumerable)(mobjWorkbook.Worksheets as dynamic)[sheetname].CustomProperties)
                {
                    if (obj != null && obj.Name.Equals("JES"))
                    {
                        obj.Delete();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Talberen.Common.Logging.TalberenLogger.Instance.LogWarning("Exception in deleteing custom property of sheet", ex);
            }
        }
    }
}
