/*
 * Defines the inputs and outputs of the spreadsheet actions, plus four actions built on
 * SpreadsheetActions: formula validation, an evaluation action that returns an output without
 * data, template schema extraction and sheet listing. Each action casts its input with as, creates
 * its own SpreadsheetActions, copies the fields it needs into a details or evaluation model, makes
 * one call and wraps the result. None of them catches exceptions, so a wrong input type or a
 * spreadsheet failure reaches the caller.
 */
using Talberen.Core.IntServerHelper.Entities;
using Talberen.Core.IntServerHelper.Interfaces;
using Talberen.Core.IntServerHelper.SpreadsheetActions;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using System;
using System.Collections.Generic;

namespace Talberen.IntSvr.Business.ProcessorActions.Actions
{
    /// <summary>
    /// The template bytes go into SpreadsheetDetails.TemplateFile, and FileName travels with them.
    /// </summary>
    public class SpreadsheetGetSheetsActionInputData : IInputData
    {
        public byte[] ScriptBlob { get; set; }
        public String FileName { get; set; }
    }

    public class SpreadsheetGetSheetsActionOutputData : IOutputData
    {
        public List<string> Sheets { get; set; }
    }
    
    /// <summary>
    /// StartCell and EndCell are passed on as text, unparsed here, together with SheetName and
    /// StartRow.
    /// </summary>
    public class SpreadsheetGetTemplateSchemaActionInputData : IInputData
    {
        public byte[] ScriptBlob { get; set; }
        public String FileName { get; set; }
        public String SheetName { get; set; }
        public String StartCell { get; set; }
        public String EndCell { get; set; }
        public int StartRow { get; set; }
    }

    public class SpreadsheetGetTemplateSchemaActionOutputData : IOutputData
    {
        /// <summary>
        /// Holds the JSON text of the template schema, not the schema object.
        /// </summary>
        public string SolutionSchema { get; set; }
        public List<string> SpreadsheetColumns { get; set; }
    }

    /// <summary>
    /// One formula checked against a list of field names; SpreadsheetEvaluateFormulaAction takes
    /// this type.
    /// </summary>
    public class SpreadsheetEvaluateExcelFormulaInputData : IInputData
    {
        public String Formula  { get; set; }
        public List<string> Fields { get; set; }
    }
    /// <summary>
    /// Formulas keyed by string with a DataTable of fields; EvaluateFormula casts its input to this
    /// type.
    /// </summary>
    public class EvaluateExcelFormula : IInputData
    {
        public Dictionary<String, string> Formula { get; set; }
        public System.Data.DataTable Fields { get; set; }
    }

    public class SpreadsheetEvaluateExcelFormulaOutputData : IOutputData
    {
        /// <summary>
        /// Set from the boolean result of validateExcelFormula.
        /// </summary>
        public bool IsValid { get; set; }
    }

    public class FormulaOutputData : IOutputData
    {
        /// <summary>
        /// Left null by EvaluateFormula, the only action here that returns this type.
        /// </summary>
        public System.Data.DataTable OutputData { get; set; }
    }
    
    /// <summary>
    /// Checks whether a formula is valid for the given field names.
    /// </summary>
    public class SpreadsheetEvaluateFormulaAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            // Null for any other input type, which makes the field reads below throw.
            SpreadsheetEvaluateExcelFormulaInputData actionInputData = actionData as SpreadsheetEvaluateExcelFormulaInputData;
            ISpreadsheetActions _spreadsheetActions = new SpreadsheetActions();

            // The evaluation model receives the formula and the field list unchanged; the
            // validation rule lives in validateExcelFormula.
            FormulaEvaluationModel evaluationModel = new FormulaEvaluationModel();
            evaluationModel.Fields = actionInputData.Fields;
            evaluationModel.Formula = actionInputData.Formula;
            var result = _spreadsheetActions.validateExcelFormula(evaluationModel);
            SpreadsheetEvaluateExcelFormulaOutputData evaluateFormulaOutputData = new SpreadsheetEvaluateExcelFormulaOutputData();
            evaluateFormulaOutputData.IsValid = result;
            // Success is never set; callers should read IsValid.
            return evaluateFormulaOutputData;
        }
    }

    /// <summary>
    /// Returns an empty result; the formula and fields passed in are not used.
    /// </summary>
    public class EvaluateFormula : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            EvaluateExcelFormula actionInputData = actionData as EvaluateExcelFormula;
            ISpreadsheetActions _spreadsheetActions = new SpreadsheetActions();

            return new FormulaOutputData();
        }
    }

    /// <summary>
    /// Reads a sheet range of a template and returns its schema as JSON plus its column names.
    /// </summary>
    public class SpreadsheetGetTemplateSchemaAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            SpreadsheetGetTemplateSchemaActionInputData actionInputData = actionData as SpreadsheetGetTemplateSchemaActionInputData;
            ISpreadsheetActions _spreadsheetActions = new SpreadsheetActions();

            // Every input field is copied across, so the spreadsheet helper sees the same range,
            // sheet and file the caller sent.
            SpreadsheetDetails spreadsheetDetails = new SpreadsheetDetails();
            spreadsheetDetails.EndCell = actionInputData.EndCell;
            spreadsheetDetails.StartCell = actionInputData.StartCell;
            spreadsheetDetails.FileName = actionInputData.FileName;
            spreadsheetDetails.TemplateFile = actionInputData.ScriptBlob;
            // StartRow is passed together with the start and end cells; its default value is 0.
            spreadsheetDetails.StartRow = actionInputData.StartRow;
            spreadsheetDetails.SheetName = actionInputData.SheetName;
            
            // The result supplies both the schema, serialized below, and the column list.
            var templateDetails = _spreadsheetActions.GetTemplateSchemaDetails(spreadsheetDetails);            
            // Only the schema part is serialized; the columns are returned as a list.
            string schema = Newtonsoft.Json.JsonConvert.SerializeObject(templateDetails.TemplateSchema);
            SpreadsheetGetTemplateSchemaActionOutputData spreadsheetGetTemplateSchemaActionOutputData = new SpreadsheetGetTemplateSchemaActionOutputData();
            spreadsheetGetTemplateSchemaActionOutputData.Success = true;
            spreadsheetGetTemplateSchemaActionOutputData.SolutionSchema = schema;
            // SpreadsheetColumns is the same list object the helper returned.
            spreadsheetGetTemplateSchemaActionOutputData.SpreadsheetColumns = templateDetails.SpreadsheetColumns;
            return spreadsheetGetTemplateSchemaActionOutputData;
        }
    }
    
    /// <summary>
    /// Lists the sheet names of a spreadsheet template.
    /// </summary>
    public class SpreadsheetGetSheetsAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            SpreadsheetGetSheetsActionInputData actionInputData = actionData as SpreadsheetGetSheetsActionInputData;
            ISpreadsheetActions _spreadsheetActions = new SpreadsheetActions();

            // Only FileName and TemplateFile are set; the sheet, cells and StartRow stay at their
            // defaults.
            SpreadsheetDetails spreadsheetDetails = new SpreadsheetDetails();
            spreadsheetDetails.FileName = actionInputData.FileName;
            spreadsheetDetails.TemplateFile = actionInputData.ScriptBlob;

            // The returned list of sheet names is passed to the output as is.
            var result = _spreadsheetActions.GetSheets(spreadsheetDetails);

            SpreadsheetGetSheetsActionOutputData getSheetsOutputData = new SpreadsheetGetSheetsActionOutputData();
            getSheetsOutputData.Sheets = result;
            getSheetsOutputData.Success = true;
            return getSheetsOutputData;
        }
    }
}
