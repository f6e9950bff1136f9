using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace MelriTro.Workflow.Shared.Models.CommonInfra
{
    /// <summary>
    /// Runs an XSL file over an XML string and returns the output as text, with the stylesheet's output settings in UTF-8
    /// (the encoding the plug-in writes the text in).
    /// </summary>
    public static class XslTransformationHelper
    {
        public static string TransformToString(string xml, string xslFile)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xslFile);
            XmlWriterSettings settings = transform.OutputSettings.Clone();
            settings.Encoding = new UTF8Encoding(false);
            using (var reader = XmlReader.Create(new StringReader(xml)))
            using (var output = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(output, settings))
                    transform.Transform(reader, null, writer);
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }
    }
}
