/*
 * Request model naming a schema, its category and description, and the solution id given as a
 * string.
 */
using System.Web;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models.FR
{
    public class ReferenceDataCopySolutionPost
    {
        public string SchemaName { get; set; }
        public string SchemaCategory { get; set; }
        public string SchemaDescription { get; set; }
        public string SolutionId { get; set; }
    }
}
