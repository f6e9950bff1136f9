using System;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// The ids are strings, not Guids, so binding does not check their format. Both file arrays
    /// start null until they are set.
    /// </summary>
    public class PublishTemplateStructure
    {
        //Rfq file in byte[]
        public Byte[] RfqFileArray { get; set; } = null;

        //Excel file in byte[]
        public Byte[] ExcelFileArray { get; set; } = null;

        //Name of excel file
        public string ExcelFileName { get; set; }

        //Server location of script
        public string ServerScriptLocation { get; set; }

        //Solution ID
        public string SolutionId { get; set; }

        //Library ID
        public string LibraryId { get; set; }

        //Worksheet Name
        public string SheetName { get; set; }

        //Script Name
        public string ScriptName { get; set; }

        //Version of template
        public string TemplateVersion { get; set; }
    }
}
