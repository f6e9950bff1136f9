/*
 * A host name with a 16-bit auth type code, which is 0 when unset.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class HostDetailModel
    {
        public string HostName { get; set; }
        public Int16 AuthType { get; set; }
    }
}
