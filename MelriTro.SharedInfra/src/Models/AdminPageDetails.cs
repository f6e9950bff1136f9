/*
 * Carries a teamspace's id, name and description together with four separate lists of
 * UsersForRoleModel entries, one per role, for reading an admin page. UpdateAdminDetails has the
 * same four lists as plain Guid arrays for writing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    public class AdminPageDetails
    {
        /// <summary>
        /// Each list keeps a public setter, so a serializer or caller can replace the whole list at
        /// once.
        /// </summary>
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "<Pending>")]
        public List<UsersForRoleModel> AdminUser { get; set; }
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "<Pending>")]
        public List<UsersForRoleModel> ULAUser { get; set; }
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "<Pending>")]
        public List<UsersForRoleModel> VisitorUser { get; set; }
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "<Pending>")]
        public List<UsersForRoleModel> ReportsAdmin { get; set; }
        public Guid TeamspaceId { get; set; }
        [SuppressMessage("Design", "CA1720:Identifier 'systemPostDesigner' contains type name", Justification = "<Pending>")]
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
