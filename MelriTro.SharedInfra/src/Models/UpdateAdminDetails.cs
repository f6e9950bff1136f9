/*
 * Write counterpart of AdminPageDetails: the four role lists arrive as arrays of user ids instead
 * of user models, together with the teamspace id, name and description.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    public class UpdateAdminDetails
    {
        public Guid[] AdminUser { get; set; }
        public Guid[] ULAUser { get; set; }
        public Guid[] VisitorUser { get; set; }
        public Guid[] ReportsAdmin { get; set; }
        public Guid TeamspaceId { get; set; }
        [SuppressMessage("Design", "CA1720:Identifier 'systemPostDesigner' contains type name", Justification = "<Pending>")]
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
