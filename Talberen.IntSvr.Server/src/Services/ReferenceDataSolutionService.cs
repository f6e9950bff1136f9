/*
 * Exposes reference-data operations as a service in which each method wraps one processor action.
 * Each method copies request fields into that action's input object, calls Action, casts the
 * returned object to the expected output type and puts the extracted value into a ServiceResponse.
 * The operations cover creating an RFQ file or template, extracting a schema from a query script
 * or a spreadsheet template, listing sheets, and checking or evaluating formulas. They do not
 * depend on each other and share only the logger. The five methods with try blocks log and rethrow
 * failures, while the two formula methods have no handler at all.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Xml.Linq;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using Talberen.IntSvr.Business.Helpers;
using Talberen.IntSvr.Business.ProcessorActions.Actions;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;

namespace Services
{
    public class ReferenceDataSolutionService : IReferenceDataSolutionService
    {
        private readonly ILogger<ReferenceDataSolutionService> logger;
        /// <summary>
        /// The typed logger is built from the injected factory, so the container only needs an
        /// ILoggerFactory registration for this service.
        /// </summary>
        public ReferenceDataSolutionService(ILoggerFactory loggerFactory)
        {
            logger = new Logger<ReferenceDataSolutionService>(loggerFactory);
        }

        public ServiceResponse<DownloadSchemaOutputmodel> CreateRFQFile(DataStoreSolutionPost solutionSchema, XDocument scriptProps, string jsonSchema)
        {
            logger.LogDebug("Entering");
            ServiceResponse<DownloadSchemaOutputmodel> response = new ServiceResponse<DownloadSchemaOutputmodel>();
            // The status starts as NoContent and is raised to Success only after the action
            // returns without throwing; the catch path replaces it with InternalServerError before
            // rethrowing.
            response.ResponseStatus = ResponseStatus.NoContent;
            try
            {
                var createRFQActionData = new CreateRFQActionData();
                logger.LogDebug($"Preparing data for creating a RFQ File");
                // Every matched case tags the request as reference data and passes the JSON schema
                // and script properties. A SolutionType outside these three cases matches nothing,
                // so the action still runs with an input whose fields all keep their defaults.
                switch (solutionSchema.SolutionType)
                {
                    case ReferenceSchemaType.Query:
                        createRFQActionData.ProductType = ProductType.ReferenceData.ToString();
                        createRFQActionData.JsonString = jsonSchema;
                        // Only a Query solution forwards the uploaded script blob; the Manual and
                        // ExcelTemplate cases leave ScriptBlob unset, so for them the action
                        // receives only the schema and the properties.
                        createRFQActionData.ScriptBlob = solutionSchema.FileBlob;
                        createRFQActionData.ScriptProps = scriptProps;
                        break;
                    case ReferenceSchemaType.Manual:
                    case ReferenceSchemaType.ExcelTemplate:
                        createRFQActionData.ProductType = ProductType.ReferenceData.ToString();
                        createRFQActionData.JsonString = jsonSchema;
                        createRFQActionData.ScriptProps = scriptProps;
                        break;
                }
                var createRFQAction = new CreateRFQAction();
                logger.LogDebug($"Creating RFQ script");
                var outData = createRFQAction.Action(createRFQActionData);
                // The as cast yields null instead of throwing when the action returns another
                // output type, so the response can still report Success with a null
                // ReferenceDataFileBlob.
                var res = new DownloadSchemaOutputmodel { ReferenceDataFileBlob = (outData as CreateRFQActionOutputData)?.ScriptBlob };
                logger.LogDebug($"RFQ script created.");
                response.Result = res;
                response.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.InternalServerError;
                response.Errors.Add(new ErrorModel() { Message = ex.Message });
                logger.LogError("Exception occured while creating the RFQ script: ", ex.ToString());
                // Because the exception is rethrown, the error status and message set above never
                // reach a caller through a return value; the caller gets the exception, and the
                // details stay in the log.
                throw;
            }
            logger.LogDebug("Exiting");
            return response;
        }

        public ServiceResponse<RFQTemplateModel> CreateRFQTemplate(PublishTemplateStructure publishTemplateStructure)
        {
            logger.LogDebug("Entering");
            ServiceResponse<RFQTemplateModel> response = new ServiceResponse<RFQTemplateModel>();
            try
            {
                // Request fields are copied one to one, except TemplateVersion, which becomes the
                // action's Version.
                var inData = new PublishRFQTemplateActionInputData
                {
                    RfqFileArray = publishTemplateStructure.RfqFileArray,
                    ExcelFileArray = publishTemplateStructure.ExcelFileArray,
                    ExcelFileName = publishTemplateStructure.ExcelFileName,
                    LibraryId = publishTemplateStructure.LibraryId,
                    ServerScriptLocation = publishTemplateStructure.ServerScriptLocation,
                    SolutionId = publishTemplateStructure.SolutionId,
                    ScriptName = publishTemplateStructure.ScriptName,
                    Version = publishTemplateStructure.TemplateVersion
                };
                var objAction = new PublishRFQTemplateAction();
                var outData = objAction.Action(inData);
                var res = new RFQTemplateModel { FileBlob = (outData as PublishRFQTemplateActionOutputData)?.TemplateBlob };
                // No status is set on success here, so ResponseStatus keeps whatever value a new
                // ServiceResponse starts with.
                response.Result = res;
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.InternalServerError;
                response.Errors.Add(new ErrorModel() { Message = ex.Message });
                logger.LogError("Exception occured while creating the RFQ template: ", ex.ToString());
                logger.LogDebug("Exiting CreateRFQTemplate");
                throw;
            }
            logger.LogDebug("Exiting");
            return response;
        }
        public ServiceResponse<string> GetSchema(DownloadSchemaPost downloadSchema, XDocument scriptProps)
        {
            logger.LogDebug("Entering");
            ServiceResponse<string> response = new ServiceResponse<string>();
           
            try
            {
                // JsonString is empty because the schema is what this call extracts, from the
                // script blob together with its properties.
                var inData = new GetSchemaActionData
                {
                    ProductType = ProductType.ReferenceData.ToString(),
                    JsonString = string.Empty,
                    ScriptBlob = downloadSchema.FileBlob,
                    ScriptProps = scriptProps
                };
                var objAction = new GetSchemaAction();
                var outData = objAction.Action(inData);
                // This is null when the action returns an output of another type, and the response
                // is still returned normally.
                var schema = (outData as GetSchemaActionOutputData)?.JSonString;
                response.Result = schema;
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.InternalServerError;
                response.Errors.Add(new ErrorModel() { Message = ex.Message });
                logger.LogError("Exception occured while fetching schema from query script: ", ex.ToString());
                throw;
            }
            logger.LogDebug("Exiting");
            return response;
        }

        public ServiceResponse<System.Collections.Generic.List<string>> GetSheets(TemplateSchemaPost documentModel)
        {
            logger.LogDebug("Entering");
            ServiceResponse<System.Collections.Generic.List<string>> response = new ServiceResponse<System.Collections.Generic.List<string>>();

            try
            {
                var actionIn = new SpreadsheetGetSheetsActionInputData
                {
                    FileName = documentModel.ResultFileName,
                    ScriptBlob = documentModel.FileBlob
                };
                var objAction = new SpreadsheetGetSheetsAction();
                var outData = objAction.Action(actionIn);
                // Sheets is null, not an empty list, when the action's output is of another type.
                response.Result = (outData as SpreadsheetGetSheetsActionOutputData)?.Sheets;
               
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.InternalServerError;
                response.Errors.Add(new ErrorModel() { Message = ex.Message });
                logger.LogError("Exception occured while fetching sheets from template: ", ex.ToString());
                throw;
            }
            logger.LogDebug("Exiting");
            return response;
        }

        public ServiceResponse<DownloadJsonModel> GetSchemaFromTemplate(TemplateSchemaPost documentModel)
        {
            logger.LogDebug("Entering");
            ServiceResponse<DownloadJsonModel> response = new ServiceResponse<DownloadJsonModel>();

            try
            {
                // The sheet name and the cell and row bounds are passed through unchanged; this
                // method does not check them.
                var actionIn = new SpreadsheetGetTemplateSchemaActionInputData
                {
                    EndCell = documentModel.EndCell,
                    FileName = documentModel.ResultFileName,
                    ScriptBlob = documentModel.FileBlob,
                    SheetName = documentModel.SheetName,
                    StartCell = documentModel.StartCell,
                    StartRow = documentModel.StartRow
                };
                var objAction = new SpreadsheetGetTemplateSchemaAction();
                var outData = objAction.Action(actionIn);
                // The output is cast once per field. FileBlob echoes the uploaded file, so the
                // caller gets it back together with the derived schema and column list.
                var res = new DownloadJsonModel
                {
                    DownloadSchema = (outData as SpreadsheetGetTemplateSchemaActionOutputData)?.SolutionSchema,
                    SpreadsheetColumns = (outData as SpreadsheetGetTemplateSchemaActionOutputData)?.SpreadsheetColumns,
                    FileBlob = documentModel.FileBlob
                };
                response.Result = res;
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.InternalServerError;
                response.Errors.Add(new ErrorModel() { Message = ex.Message });
                logger.LogError("Exception occured while fetching schema from template: ", ex.ToString());
                throw;
            }
            logger.LogDebug("Exiting");
            return response;
        }

        public ServiceResponse<bool> EvaluateExcelFormula(FormulaEvalModel formulaModel)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            // There is no try block, so an exception from the action reaches the caller without
            // being logged or turned into an error status.
            var actionIn = new SpreadsheetEvaluateExcelFormulaInputData
            {
                Fields = formulaModel.FieldNames,
                Formula = formulaModel.Formula
            };
            var objAction = new SpreadsheetEvaluateFormulaAction();
            var outData = objAction.Action(actionIn);
            // Because the cast uses as, an output of another type makes the IsValid access throw
            // NullReferenceException.
            response.Result = (outData as SpreadsheetEvaluateExcelFormulaOutputData).IsValid;
            logger.LogDebug("Exiting");
            return response;
        }

        public ServiceResponse<DataTable> Evaluate(FormulaEvaluateModel formulaModel)
        {
            logger.LogDebug("Entering");
            ServiceResponse<DataTable> response = new ServiceResponse<DataTable>();
            // FieldNames and Formula are passed as in EvaluateExcelFormula, but to a different
            // action that returns evaluated data as a DataTable rather than a validity flag.
            var actionIn = new EvaluateExcelFormula
            {
                Fields = formulaModel.FieldNames,
                Formula = formulaModel.Formula
            };
            var objAction = new EvaluateFormula();
            var outData = objAction.Action(actionIn);
            // As in EvaluateExcelFormula, an output of another type makes this member access throw
            // NullReferenceException.
            response.Result = (outData as FormulaOutputData).OutputData;
            logger.LogDebug("Exiting");
            return response;
        }
    }
}
