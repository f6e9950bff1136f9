/*
 * Adds header-handling flags, a provider name and several identifier strings to UserAuthModel.
 * ExpiryTicks is kept as a string, so callers must parse it.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    public class UserAuthModelExtended : UserAuthModel
    {
        public string PublicIdentifier { get; set; }
        public string ExpiryTicks { get; set; }
        public string IdentifierId { get; set; }
        public string PublicXmlIdentifier { get; set; }
        public bool RandomizeHeaders { get; set; }
        public bool EncryptHeaders { get; set; }
        public string Provider { get; set; }
    }
}
