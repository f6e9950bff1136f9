/*
 * A name generator record: nullable long id, name, template, last value, and solution, teamspace
 * and tenant ids held as strings, plus an integer type.
 */
namespace MelriTro.Workflow.Shared.Models
{
    using System;

    public class SVNameGenModel
    {
        public long? ID { get; set; }
        public string Name { get; set; }
        public string Template { get; set; }
        public string LastValue { get; set; }
        public string SolutionId { get; set; }
        public string TeamSpaceId { get; set; }
        public string TenantID { get; set; }
        public int Type { get; set; }
    }
}
