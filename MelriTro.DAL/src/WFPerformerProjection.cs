/*
 * Same fields as WF_Performer but without length caps or the WFProcess navigation, so it holds
 * performer data with no link to a process object.
 */
using System;

namespace MelriTro.DAL
{
    public class WFPerformerProjection
    {
        public Guid ID { get; set; }
        public Guid ProcId { get; set; }
        public Guid OriginalProcId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public Guid UserId { get; set; }
        public string FullName { get; set; }
        public string PerformerDefName { get; set; }
        public string LookupKey { get; set; }
    }
}
