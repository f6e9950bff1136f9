using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace MelriTro.Workflow.Shared.Models.CommonInfra
{
    /// <summary>
    /// Runs an XSL file over an XML string and returns the output as text.
    /// </summary>
    public static class XslTransformationHelper
    {
        public static string TransformToString(string xml, string xslFile)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xslFile);
            using (var reader = XmlReader.Create(new StringReader(xml)))
            using (var writer = new StringWriter())
            {
                transform.Transform(reader, null, writer);
                return writer.ToString();
            }
        }
    }
}
