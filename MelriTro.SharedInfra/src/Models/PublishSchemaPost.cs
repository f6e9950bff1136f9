/*
 * Holds the request data for publishing a schema: its names, workflow and run types, the target
 * solution, and raw message bytes.
 */
namespace MelriTro.SharedInfra.Models
{
    public class PublishSchemaPost
    {
        public string SchemaName { get; set; }

        public string workflowType { get; set; }

        public string SheetName { get; set; }

        public string ExcelFileName { get; set; }

        public bool PublishTemplate { get; set; }

        public string AutoRunType { get; set; }

        public string Title { get; set; }

        public string FileName { get; set; }

        public System.Guid SolutionId { get; set; }

        /// <summary>
        /// Json.NET reads and writes a byte array as a base64 string.
        /// </summary>
        public byte[] SchemaMessageData { get; set; }
    }
}
