/*
 * Reacts to feature events on a SharePoint web, the feature's parent being cast to SPWeb. On
 * activation it checks that the web's UI version matches the configured one, then turns on a fixed
 * set of features at the site collection and then at the web, running with elevated privileges. On
 * deactivation it removes two of the web-level features it added and asks SiteCreation to delete
 * the site version stored for the web's URL. Both handlers log failures and rethrow them so
 * SharePoint reports the event as failed. Install and uninstall events do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using System.Data.SqlClient;
using Talberen.ralneDor.ApplicationPages.Common;
using Microsoft.SharePoint.Administration;

namespace Talberen.ralneDor.ApplicationPages.Features.Web
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("0ee0078c-025c-4e06-8981-c173c3895815")]
    public class WebEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// An event handler that handles feature activation events.
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            Logger.Debug("WebFeatureReceiver FeatureActivated invoked");

            try
            {
                SPWeb spWeb = (SPWeb)properties.Feature.Parent;
                // Elevation applies only to objects created inside the delegate, so the site and
                // web are reopened from the URL here rather than reusing spWeb; the using blocks
                // dispose of them when the delegate ends.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite spSiteElevated = new SPSite(spWeb.Url))
                    {
                        using (SPWeb spWebElevated = spSiteElevated.OpenWeb())
                        {

                            string uiVersion = ConfigurationSettings.AppSettings["SP2013UIVersion"].ToString();

                            // The configured value is compared as text with the web's numeric
                            // UIVersion. For example, a setting of "15" on a web with UIVersion 14
                            // fails the match, so siteVersion stays "SP2010", otherVersion becomes
                            // "SP2013", and activation is refused before any feature is added.
                            if (!uiVersion.Equals(spWeb.UIVersion.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                string siteVersion = "SP2010";
                                string otherVersion = "SP2010";

                                if (spWeb.UIVersion == 15)
                                {
                                    siteVersion = "SP2013";
                                }

                                if (uiVersion.Equals("15", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    otherVersion = "SP2013";
                                }


                                // The localized message gets the configured version label as its
                                // first argument and the web's own label as its second. Throwing
                                // here makes the activation fail after the error is logged by the
                                // outer catch.
                                throw new SPException(string.Format(Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(
                                    Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName,
                                    () => Talberen.ralneDor.Localization.Resources.Talberen_Common.IDM_CannotActivateFeature), otherVersion, siteVersion));
                            }

                            //add features 
                            spSiteElevated.Features.Add(new Guid("08918D84-F22F-4705-9FAC-02EA678D6E72"), true);
                            // Site-scoped features are added before the web-scoped ones below. The
                            // second argument forces each activation. If one Add throws, the
                            // remaining features are not added, and those already added stay
                            // active.
                            spSiteElevated.Features.Add(new Guid("0821EAA3-5270-4b1b-BC68-EB172C26E47E"), true);
                            spSiteElevated.Features.Add(new Guid("c5e2ff3f-b7fe-4483-b65c-2806db8e3031"), true);
                            spSiteElevated.Features.Add(new Guid("57d900b8-aa68-447c-900b-68098211e321"), true);
                            spSiteElevated.Features.Add(new Guid("D4C9AD22-DEB1-46c1-ADCB-5EDCA5E78E9F"), true);
                            spSiteElevated.Features.Add(new Guid("83519D74-45AF-42cb-BADA-8CF0A910ACD6"), true);
                            spSiteElevated.Features.Add(new Guid("BD80D626-89C7-495d-8637-9D7ED02DFBDC"), true);
                            spSiteElevated.Features.Add(new Guid("C3270D49-C35E-4bee-A09A-C7C47C2717B9"), true);
                            spSiteElevated.Features.Add(new Guid("8C6535D6-2934-4185-87DA-72C9AE4C8221"), true);
                            spSiteElevated.Features.Add(new Guid("df846a4f-ca20-4ae9-b66b-56658af61175"), true);
                            spSiteElevated.Features.Add(new Guid("4eac4502-a9da-43ed-92c7-fd6966c4db45"), true);
                            spSiteElevated.Features.Add(new Guid("5FC923C0-E84A-4909-84C6-F64942BABD26"), true);
                            spSiteElevated.Features.Add(new Guid("D4EDF4DC-9B14-4212-85B1-B97D822D1548"), true);
                            spSiteElevated.Features.Add(new Guid("de2ffb8d-b8da-4af9-8fc0-3b5f2b2346ad"), true);

                            // These are added on the web opened under elevation, not on the web
                            // passed in by SharePoint.
                            spWebElevated.Features.Add(new Guid("53336787-7601-43F8-8CDF-FCA409F2A3CC"), true);
                            spWebElevated.Features.Add(new Guid("D5522D3F-5AEF-4F8A-AC25-900D5680CFCF"), true);
                            spWebElevated.Features.Add(new Guid("9FC0B08D-8954-44E2-8FF3-BDE95A69C979"), true);
                            spWebElevated.Features.Add(new Guid("7615BD57-75AD-475F-88CA-9B5038489FA6"), true);
                            spWebElevated.Features.Add(new Guid("DBAC6EC2-4942-4407-B705-6927D37042B3"), true);
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while activating feature.", ex);
                // Rethrowing after logging lets SharePoint treat the activation as failed instead
                // of silently succeeding.
                throw ex;
            }

            // Reached only when activation finished without an exception.
            Logger.Debug("Exiting WebFeatureReceiver FeatureActivated.");

        }

        /// <summary>
        /// An event handler that handles feature deactivation events.
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            Logger.Debug("WebFeatureReceiver FeatureDecativating invoked");

            // Deactivation uses the web from the event directly, without elevation, so removals
            // run with the calling user's rights.
            SPWeb spWeb = (SPWeb)properties.Feature.Parent;

            try
            {
                // Only two of the web-level features added on activation are removed here, with
                // force set. Site-level features added on activation are left in place.
                spWeb.Features.Remove(new Guid("9FC0B08D-8954-44E2-8FF3-BDE95A69C979"), true);
                spWeb.Features.Remove(new Guid("D5522D3F-5AEF-4F8A-AC25-900D5680CFCF"), true);

                Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.SiteCreation sc = new Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.SiteCreation();
                // Runs only if both removals succeed. A failure in either removal skips this call,
                // and the error is logged and rethrown.
                sc.DeleteSiteVersion(spWeb.Url);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while deactivating feature.", ex);
                throw ex;
            }
            Logger.Debug("Exiting WebFeatureReceiver FeatureDeactivating.");
        }

        /// <summary>
        /// An event handler that handles feature installation events.
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// An event handler that handles feature uninstallation events.
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

    }
}
