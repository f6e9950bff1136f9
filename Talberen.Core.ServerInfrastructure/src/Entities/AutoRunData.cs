/*
 * Holders for autorun input: each script, input file and data source pairs an XML properties
 * document with its raw bytes.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    public class ScriptInfo
    {
        public XDocument ScriptProps { get; set; }

        public byte[] ScriptBlob { get; set; }
    }

    public class InputFiles
    {
        public XDocument InputFileProps { get; set; }

        public byte[] InputFileBlob { get; set; }
    }

    public class DataSource
    {
        public XDocument DataProps { get; set; }

        public byte[] DatasourceStream { get; set; }
    }

    /// <summary>
    /// ExecutionInfoXML and ServerParams come from InputData; InputFiles is a growable list, while
    /// scripts and data sources are fixed-size arrays.
    /// </summary>
    public class AutoRunData : InputData
    {
        public ScriptInfo[] ScriptInfo { get; set; }

        public DataSource[] DataSource { get; set; }

        public List<InputFiles> InputFiles { get; set; }

        public XElement FinxHeaders { get; set; }
    }
}
