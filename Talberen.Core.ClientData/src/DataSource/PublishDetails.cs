/*
 * Carries the data for one publish: file contents as byte arrays with the workbook name, script
 * name, location and version, and library and solution identifiers.
 */
namespace Talberen.Core.ClientData.DataSource
{
    using System;

    public class PublishDetails
    {
        public byte[] RfqFileArray { get; set; }

        public string ExcelFileName { get; set; }

        public string ServerScriptLocation { get; set; }

        public string LibraryId { get; set; }

        public string SolutionId { get; set; }

        public byte[] ExcelFileArray { get; set; }

        public string ScriptName { get; set; }

        public string Version { get; set; }
    }
}
