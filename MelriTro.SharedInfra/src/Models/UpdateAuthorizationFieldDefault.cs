/*
 * Adds the entry's string id to the five inherited authorization field texts.
 */
namespace MelriTro.SharedInfra.Models
{
    public class UpdateAuthorizationFieldDefault:AddAuthorizationFieldDefault
    {
        public string AuthorizationFieldId { get; set; }
    }
}
