/*
 * Three text fields that describe a template file: source, extension and name.
 */
namespace MelriTro.SharedInfra.Models
{
    public class TemplateSchemaBlob
    {
        public string src { get; set; }
        public string extension { get; set; }
        public string name { get; set; }
    }
}
