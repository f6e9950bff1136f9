/*
 * Holds Excel and schema payloads that travel as raw byte arrays, plus inputs for evaluating
 * formulas. TemplateSchemaPost and DownloadSchemaPost extend ReferenceSchemaPost and require the
 * file bytes; the other models are plain carriers.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using DataTable = System.Data.DataTable;

namespace MelriTro.SharedInfra.Models.IS
{
    public class TemplateSchemaPost : ReferenceSchemaPost
    {
        [Required]
        public byte[] FileBlob { get; set; }
        public string ResultFileName { get; set; }
        public string StartCell { get; set; }
        public string EndCell { get; set; }
        public int StartRow { get; set; }
    }

    public class DownloadSchemaPost : ReferenceSchemaPost
    {
        [Required]
        public byte[] FileBlob { get; set; }
        public string DownloadFileName { get; set; }
        public string ScriptType { get; set; }
    }

    public class DownloadSchemaOutputmodel
    {
        public byte[] ReferenceDataFileBlob { get; set; }
    }
    public class DownloadJsonModel
    {
        public byte[] FileBlob { get; set; }
        public string DownloadSchema { get; set; }
        public List<string> SpreadsheetColumns { get; set; }
    }
    public class RFQTemplateModel
    {
        public byte[] FileBlob { get; set; }
    }
    public class ExcelTemplateModel
    {
        public List<string> RowSources { get; set; }
        public byte[] FileBlob { get; set; }
    }

    public class FormulaEvalModel
    {
        public List<string> FieldNames { get; set; }
        public string Formula { get; set; }
    }

    /// <summary>
    /// Unlike FormulaEvalModel, holds the field data as a table and the formulas as a string-keyed
    /// map, so several formulas travel in one request.
    /// </summary>
    public class FormulaEvaluateModel
    {
        public DataTable FieldNames { get; set; }
        public Dictionary<string, string> Formula { get; set; }

    }
}
