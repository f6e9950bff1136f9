/*
 * Flat read model linking a solution's id and name to its data file library, teamspace and tenant.
 */
using System;

namespace MelriTro.DAL.Projections
{
    public class ExcelSolutionProjection
    {
        public string DataFileLibraryName { get; set; }
        public Guid SolutionId { get; set; }
        public string SolutionName { get; set; }
        public Guid DataFileLibraryId { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
    }
}
