/*
 * Adds a web-application-scoped feature from a site-scoped feature. On activation it takes the
 * parent site collection's web application and, with elevated privileges, adds the feature whose
 * id is WebAppTimerJobFeatureGuid. Failures are logged and not rethrown, so the site feature still
 * activates. The other overrides do nothing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.Features.ActiVateWebAppFeatures
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("9bc2e2f8-13ec-44d4-aaa9-a0b1408080a3")]
    public class ActiVateWebAppFeaturesEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Id of the web application feature that FeatureActivated adds.
        /// </summary>
        const string WebAppTimerJobFeatureGuid = "226FC810-9086-4fae-B5EC-884C4C2BDAE0";
        const string ChartEntryFeatureGuid = "28f45cde-f085-4465-9995-0c935a8fdd7d";

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSecurity.CodeToRunElevated codeToRunElevated = null;

            Logger.Debug("SiteCollROIWebPartFeatureReceiver FeatureActivated invoked");

            try
            {
                if (codeToRunElevated == null)
                {
                    codeToRunElevated = delegate
                    {
                        // The feature's parent is cast to SPSite, so this receiver works only for
                        // a site-collection-scoped feature.
                        SPSite site = (SPSite)properties.Feature.Parent;
                        SPWebApplication spWebApplication = site.WebApplication;
                        // The second argument, true, forces activation even if the feature is
                        // already active in that web application.
                        spWebApplication.Features.Add(new Guid(WebAppTimerJobFeatureGuid), true);

                        Logger.Debug("Web application feature for Web config entry activated.");
                    };
                }

                SPSecurity.RunWithElevatedPrivileges(codeToRunElevated);
            }
            catch (Exception exception)
            {
                // The error is logged and swallowed, so activation of the site feature goes on.
                Logger.Error("Error while activating the Web application feature for Web config entry.", exception);
            }
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }


        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }


        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
