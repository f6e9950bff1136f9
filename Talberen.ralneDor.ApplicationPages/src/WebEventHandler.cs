/*
 * Before a site is deleted, looks up its configuration record by the web's ID, collects the policy
 * IDs tied to that record, and asks SiteConfiguration to delete them. Whether the site deletion
 * may proceed depends on that result and on the current user.
 */
using System;
using System.Data;
using Microsoft.SharePoint;

using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class WebEventHandler : SPWebEventReceiver
    {
        /// <summary>
        /// A site was deleted.
        /// </summary>
        public override void WebDeleting(SPWebEventProperties properties)
        {
            base.WebDeleting(properties);
            var oSiteConfig = new SiteConfiguration();
            try
            {
                Logger.Debug("Entering...");
                string webId = Convert.ToString(properties.Web.ID);

                Policy policy = new Policy();
                int SiteConfigID = oSiteConfig.GetSiteConfigIDBySiteID(webId);                
                DataTable policyIDTable = policy.GetPolicyIDBySiteConfigId(SiteConfigID);

                bool delSite = oSiteConfig.DeleteSite(SiteConfigID, policyIDTable);

                // Delete succeeded: site deletion continues. Delete failed and the user is a site
                // collection administrator: it continues anyway. Delete failed and the user is
                // not: it is cancelled with a localized message.
                if (!delSite && !properties.Web.CurrentUser.IsSiteAdmin)
                {
                    properties.ErrorMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.EventHandler_IDM_ErrorOnWebDelete);
                    properties.Cancel = true;                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, and Cancel stays false, so a lookup or
                // delete error lets the site deletion go ahead.
                Logger.Error("Error occured: ", ex);
            }
            finally
            {
                oSiteConfig = null;
            }
            Logger.Debug("Exiting...");
        }
    }
}
