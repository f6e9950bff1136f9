/*
 * Five unvalidated text fields that describe an authorization field entry; the update variant adds
 * an id.
 */
namespace MelriTro.SharedInfra.Models
{
    public class AddAuthorizationFieldDefault
    {
        public string TableName { get; set; }
        public string ObjectName { get; set; }
        public string FieldName { get; set; }
        public string FieldText { get; set; }
        public string AuthoText { get; set; }
    }
}
