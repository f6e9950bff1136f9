/*
 * Repoints a SharePoint web's master page and custom master page URLs when the feature is turned
 * on or off. Activation swaps both to a page named by the "CentralDefaultMaster" setting.
 * Deactivation swaps them back to a stock page chosen from the "CentralSPVersion" and
 * "SP2013UIVersion" settings. Each change keeps the URL up to its last '/', replaces only the file
 * name, and is saved with Update. Failures are logged and then thrown again.
 */
using Pages = Microsoft.SharePoint.WebControls;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.Features.MasterPages
{
    /// <summary>
    /// MasterPages Event Receiver
    /// </summary>
    [Guid("04ca52ae-4d09-4e16-a541-b5f544be452e")]
    public class MasterPagesEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// MasterPages Master page names
        /// </summary>
        struct MasterPages
        {
            /// <summary>
            /// File names only, with no path; each is appended after the last '/' of the web's
            /// current URL.
            /// </summary>
            public const string Default = "default.master";
            public const string Defaultv4 = "v4.master";
            public const string Defaultv15 = "seattle.master";
        }

        /// <summary>
        /// To activate the custom Master page feature
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("MasterPageFeatureReceiver FeatureActivated invoked");
                // The parent is cast to SPWeb, so the feature only works at web scope; any other
                // parent makes the cast throw, and the catch below handles it.
                SPWeb oWeb = (SPWeb)properties.Feature.Parent;
                string customMasterUrl = oWeb.CustomMasterUrl;
                string masterUrl = oWeb.MasterUrl;
                string NewMasterPageName = ConfigurationSettings.AppSettings["CentralDefaultMaster"].ToString();

                // Change the master page url
                customMasterUrl = customMasterUrl.Remove(customMasterUrl.LastIndexOf('/') + 1) + NewMasterPageName;
                // Example: "/sites/a/_catalogs/masterpage/v4.master" becomes
                // "/sites/a/_catalogs/masterpage/" plus the configured name. If a URL has no '/',
                // LastIndexOf gives -1, Remove(0) empties it, and the result is just the file
                // name.
                masterUrl = masterUrl.Remove(masterUrl.LastIndexOf('/') + 1) + NewMasterPageName;
                
                oWeb.CustomMasterUrl = customMasterUrl;
                oWeb.MasterUrl = masterUrl;
                // The two URL properties only change the in-memory SPWeb; without Update nothing
                // is persisted.
                oWeb.Update();

                Logger.Debug("Exiting MasterPageFeatureReceiver FeatureActivated");
            }
            catch (Exception e)
            {
                Logger.Error("Error while activating Master page feature", e);
                // The SPException carries only the message text, so the full exception is logged
                // first to keep its details.
                throw new SPException("Error occured while activating the Master page feature :- " + e.Message);
            }
        }

        /// <summary>
        /// To deactivate the custom Master page feature
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("MasterPageFeatureReceiver FeatureDeactivating invoked");
                // The parent is cast to SPWeb here too, matching the cast in FeatureActivated.
                SPWeb oWeb = (SPWeb)properties.Feature.Parent;
                string customMasterUrl = oWeb.CustomMasterUrl;
                string masterUrl = oWeb.MasterUrl;

                // The branches test the version string's prefix: "12." restores default.master,
                // "15." picks a page by UI setting, and any other value falls through to
                // v4.master.
                if (ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("12."))
                {
                    customMasterUrl = customMasterUrl.Remove(customMasterUrl.LastIndexOf('/') + 1) + MasterPages.Default;
                    masterUrl = masterUrl.Remove(masterUrl.LastIndexOf('/') + 1) + MasterPages.Default;
                }
                else if (ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("15."))
                {
                    string spUI=ConfigurationSettings.AppSettings["SP2013UIVersion"].ToString();
                    // The setting must equal "15" (case is ignored) to get seattle.master; any
                    // other value, such as "14", gives v4.master.
                    if (spUI.Equals("15",StringComparison.InvariantCultureIgnoreCase))
                    {
                        // If SP UI is set to 2013 then change master page to seattle.master
                        customMasterUrl = customMasterUrl.Remove(customMasterUrl.LastIndexOf('/') + 1) + MasterPages.Defaultv15;
                        masterUrl = masterUrl.Remove(masterUrl.LastIndexOf('/') + 1) + MasterPages.Defaultv15;
                    }
                    else
                    {
                        // Else change master page to v4.master
                        customMasterUrl = customMasterUrl.Remove(customMasterUrl.LastIndexOf('/') + 1) + MasterPages.Defaultv4;
                        masterUrl = masterUrl.Remove(masterUrl.LastIndexOf('/') + 1) + MasterPages.Defaultv4;
                    }
                }
                else
                {
                    // Fallback for versions starting with neither "12." nor "15.".
                    customMasterUrl = customMasterUrl.Remove(customMasterUrl.LastIndexOf('/') + 1) + MasterPages.Defaultv4;
                    masterUrl = masterUrl.Remove(masterUrl.LastIndexOf('/') + 1) + MasterPages.Defaultv4;
                }
                oWeb.CustomMasterUrl = customMasterUrl;
                oWeb.MasterUrl = masterUrl;
                // Persists both restored URLs; the two assignments above have no effect until this
                // call.
                oWeb.Update();
                Logger.Debug("Exiting MasterPageFeatureReceiver FeatureDeactivating");
            }
            catch (Exception e)
            {
                Logger.Error("Error while deactivating Master page feature", e);
                // The exception is rethrown after logging, so a failure here makes the
                // deactivation itself fail.
                throw e;
            }
        }

        /// <summary>
        /// To install the custom Master page feature
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            // do nothing
        }

        /// <summary>
        /// To uninstall the custom Master page feature
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // do nothing
        }

    }
}
