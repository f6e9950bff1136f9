/*
 * Bundles six string values describing a signed-in user's site context: the user and tenant, the
 * base URL, the chosen team space and a default app.
 */
namespace Talberen.Core.FinxServiceProxy
{
    public class UserSiteLoginDetails
    {
        /// <summary>
        /// There is no parameterless constructor, so every instance is built with all six values up
        /// front; nulls are accepted, and each property stays settable afterwards.
        /// </summary>
        public UserSiteLoginDetails(string userId, string tenantId, string finxBaseUrl, string teamSpaceId,string teamSpaceName, string defaultAppId)
        {
            UserId = userId;
            TenantId = tenantId;
            FinxBaseUrl = finxBaseUrl;
            TeamSpaceId = teamSpaceId;
            TeamSpaceName = teamSpaceName;
            DefaultAppId = defaultAppId;
        }

        public string UserId { get; set; }
        public string TenantId { get; set; }
        public string FinxBaseUrl { get; set; }
        public string TeamSpaceId { get; set; }
        public string TeamSpaceName { get; set; }
        public string DefaultAppId { get; set; }
    }
}
