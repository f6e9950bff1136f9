/*
 * Declares synchronous operations for schemas, sheets, templates and formula evaluation, each
 * taking a posted model and returning its result in ServiceResponse.
 */
using System.Xml.Linq;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using System.Collections.Generic;
using System.Data;

namespace MelriTro.SharedInfra.IServices.IS
{
    public interface IReferenceDataSolutionService
    {
        /// <summary>
        /// GetSchema and CreateRFQFile also take script properties as an XDocument, and
        /// CreateRFQFile takes a JSON schema string as well.
        /// </summary>
        ServiceResponse<string> GetSchema(DownloadSchemaPost documentModel, XDocument scriptProps);
        ServiceResponse<List<string>> GetSheets(TemplateSchemaPost documentModel);
        ServiceResponse<DownloadJsonModel> GetSchemaFromTemplate(TemplateSchemaPost documentModel);
        ServiceResponse<DownloadSchemaOutputmodel> CreateRFQFile(DataStoreSolutionPost solutionSchema, XDocument scriptProps, string jsonSchema);
        ServiceResponse<RFQTemplateModel> CreateRFQTemplate(PublishTemplateStructure publishTemplateStructure);
        ServiceResponse<bool> EvaluateExcelFormula(FormulaEvalModel formulaModel);
        /// <summary>
        /// Evaluate returns a System.Data.DataTable, while EvaluateExcelFormula returns only a
        /// bool.
        /// </summary>
        ServiceResponse<DataTable> Evaluate(FormulaEvaluateModel formulaModel);
    }
}
