/*
 * Builds a published spreadsheet template. The input fields are copied into PublishDetails, which
 * a new SpreadsheetActions instance turns into template bytes. Those bytes are returned as
 * TemplateBlob. There is no exception handling, so spreadsheet errors propagate to the caller.
 */
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.IntServerHelper.Interfaces;
using Talberen.Core.IntServerHelper.SpreadsheetActions;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using System;

namespace Talberen.IntSvr.Business.ProcessorActions.Actions
{
    public class PublishRFQTemplateActionInputData : IInputData
    {
        public Byte[] RfqFileArray { get; set; }
        public Byte[] ExcelFileArray { get; set; }
        public String ExcelFileName { get; set; }
        public String ServerScriptLocation { get; set; }
        public String SolutionId { get; set; }
        public String LibraryId { get; set; }
        public String ScriptName { get; set; }
        public String Version { get; set; }
    }

    public class PublishRFQTemplateActionOutputData : IOutputData
    {
        public Byte[] TemplateBlob { get; set; }
    }
    
    public class PublishRFQTemplateAction : IAction
    {
        /// <summary>
        /// The cast with "as" yields null for a different input type, and MapProperties then throws
        /// on its first property read.
        /// </summary>
        public IOutputData Action(IInputData actionData)
        {
            PublishRFQTemplateActionInputData actionInputData = actionData as PublishRFQTemplateActionInputData;
            PublishDetails _objPublishDetails = new PublishDetails();            
            _objPublishDetails = MapProperties(actionInputData);
            ISpreadsheetActions _spreadsheetActions = new SpreadsheetActions();
            // The published bytes overwrite the input's ExcelFileArray, so after this call the
            // input object no longer holds the workbook that was sent in.
            actionInputData.ExcelFileArray = _spreadsheetActions.GetPublishedTemplate(_objPublishDetails);

            PublishRFQTemplateActionOutputData publishRFQTemplateActionOutputData = new PublishRFQTemplateActionOutputData();            
            publishRFQTemplateActionOutputData.Success = true;
            publishRFQTemplateActionOutputData.TemplateBlob = actionInputData.ExcelFileArray;
            return publishRFQTemplateActionOutputData;
        }
        /// <summary>
        /// Appends ".Rfq" unless the extension is already ".rfq" in any casing. For example,
        /// "Prices.xlsx" becomes "Prices.xlsx.Rfq", while "Prices.RFQ" is returned unchanged.
        /// </summary>
        private string GetReferenceDataFileName(string fileName) {
            string refDataFileName = fileName;
            if (!System.IO.Path.GetExtension(fileName).Equals(".rfq", StringComparison.InvariantCultureIgnoreCase)) {
                refDataFileName = fileName + ".Rfq";
            }
            return refDataFileName;
        }
        /// <summary>
        /// Plain field-by-field copy; assignment copies array references, so PublishDetails shares
        /// the same byte arrays as the input.
        /// </summary>
        private PublishDetails MapProperties(PublishRFQTemplateActionInputData actionData)
        {
            PublishDetails objPublishDetails = new PublishDetails();
            objPublishDetails.ExcelFileArray = actionData.ExcelFileArray;
            objPublishDetails.ExcelFileName = actionData.ExcelFileName;
            objPublishDetails.RfqFileArray = actionData.RfqFileArray;
            objPublishDetails.ServerScriptLocation = actionData.ServerScriptLocation;
            objPublishDetails.LibraryId = actionData.LibraryId;
            objPublishDetails.SolutionId = actionData.SolutionId;
            objPublishDetails.ScriptName = actionData.ScriptName;
            objPublishDetails.Version = actionData.Version;

            return objPublishDetails;
        }
    }
}
