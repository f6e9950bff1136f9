/*
 * Per-request identity values: logged-in user, tenant, teamspace and tenant code; FinxHelper fills
 * the three GUIDs from request headers.
 */
using System;

namespace MelriTro.SharedInfra
{
    public class FinxContext
    {
        public Guid? LoggedInUserId { get; set; }
        public Guid? TenantId { get; set; }
        public Guid? TeamspaceId { get; set; }
        public string TenantCode { get; set; }
    }
}
