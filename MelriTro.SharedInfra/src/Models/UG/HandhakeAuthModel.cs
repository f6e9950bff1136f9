/*
 * Carries a handshake token with its service id, an expiry kept as a string of ticks that readers
 * must parse, public key identifiers and a subscribe flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models.UG
{
    public class HandhakeAuthModel
    {
        public string Token { get; set; }
        public Guid ServiceId { get; set; }
        public string ExpiryTicks { get; set; }
        public string PublickKeyId { get; set; }
        public string PublicXmlIdentifier { get; set; }
        public bool Subscribe { get; set; }
    }
}
