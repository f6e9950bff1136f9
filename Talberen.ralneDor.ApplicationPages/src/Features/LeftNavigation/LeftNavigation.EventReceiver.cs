/*
 * Adds an Administration link to a web's Quick Launch when a web-scoped feature is activated, and
 * removes it when the feature is deactivated. Activation creates the node with the title localized
 * for the web. It then sets a title for each language installed on the farm, so users see the link
 * in their own UI language. Deactivation deletes every top-level Quick Launch node whose title
 * matches the web-localized title, ignoring case. Errors in both are logged and rethrown, so the
 * feature operation fails.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Workflow;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.Features.LeftNavigation
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("bc5f0f9b-0902-43e0-a933-f3f2bdd493e3")]
    public class LeftNavigationEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("LeftNavigationFeatureReceiver FeatureActivated invoked");
                // The feature's parent must be an SPWeb, so the feature is scoped to a web.
                SPWeb spWeb = (SPWeb)properties.Feature.Parent;
                // Unsafe updates are allowed for the changes below and switched off again after
                // the web is updated.
                spWeb.AllowUnsafeUpdates = true;
                SPNavigationNodeCollection nodes = spWeb.Navigation.QuickLaunch;
                string strUrl = @"./_layouts/Talberen.ralneDor/Administration.aspx";
                string strResourceKey = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(spWeb,
                    Localization.Resources.Talberen_Settings.ResourceManager.BaseName,
                    () => Localization.Resources.Talberen_Settings.Administration_IDPT);
                // The third argument marks the URL as external, so the relative layouts path is
                // stored as given.
                SPNavigationNode spNode = new SPNavigationNode(strResourceKey, strUrl, true);
                // Adding the node to the collection saves it, which is needed before the
                // TitleResource values below can be stored on it.
                nodes.AddAsLast(spNode);
                string strTitleResource = string.Empty;
                // Each language pack installed on the farm gets its own title for the node.
                SPLanguageCollection spLanguages = SPRegionalSettings.GlobalInstalledLanguages;
                System.Globalization.CultureInfo cultureInfo = null;
                int intLanguageCount = spLanguages.Count;
                for (int intLanguageCounter = 0; intLanguageCounter < intLanguageCount; intLanguageCounter++)
                {
                    cultureInfo = new System.Globalization.CultureInfo(spLanguages[intLanguageCounter].LCID);
                    strTitleResource = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(
                        Localization.Resources.Talberen_Settings.ResourceManager.BaseName,
                        () => Localization.Resources.Talberen_Settings.Administration_IDPT,
                          (uint)cultureInfo.LCID);
                    // Stores the title for that culture, so the Quick Launch shows it in the
                    // matching UI language.
                    spNode.TitleResource.SetValueForUICulture(cultureInfo, strTitleResource);
                    cultureInfo = null;
                }
                // These Update calls save the per-language titles and the web.
                spNode.Update();
                spWeb.Update();
                spWeb.AllowUnsafeUpdates = false;
                Logger.Debug("Exiting LeftNavigationFeatureReceiver FeatureActivated");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while creating Central navigation link", ex);
                throw ex;
            }
        }
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("LeftNavigationFeatureReceiver FeatureDeactivating invoked");
                SPWeb spWeb = (SPWeb)properties.Feature.Parent;
                SPNavigationNodeCollection nodes = spWeb.Navigation.QuickLaunch;
                // The count is read once before deleting; walking backwards keeps the indexes
                // still to be visited valid after a deletion.
                int rowCount = nodes.Count;
                // The title is matched against the text localized for the web, the same lookup
                // that activation used for the node's default title.
                string strResourceKey = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(spWeb,
                    Localization.Resources.Talberen_Settings.ResourceManager.BaseName,
                    () => Localization.Resources.Talberen_Settings.Administration_IDPT);
                for (int count = rowCount - 1; count >= 0; count--)
                {
                    // Every matching node is deleted, including copies left by earlier
                    // activations.
                    if (nodes[count].Title.Equals(strResourceKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        nodes[count].Delete();
                    }
                }
                Logger.Debug("Exiting LeftNavigationFeatureReceiver FeatureDeactivating");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while deleting Central navigation link", ex);
                throw ex;
            }
        }
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
