/*
 * Creates custom role definitions and groups for the web a feature is activated on, and deletes
 * two metadata lists from that web when the feature is deactivated. Both handlers log and rethrow
 * any error so that SharePoint reports the activation or deactivation as failed. Install and
 * uninstall do nothing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;


namespace Talberen.ralneDor.ApplicationPages.Features.Roles
{
    [Guid("0a0bc230-ac6b-4c89-9a57-86b8e1eade3e")]
    public class RolesEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("CreateRolesFeatureReceiver FeatureActivated invoked");
                // The cast assumes the feature is web-scoped; any other parent type throws here,
                // and the catch below logs and rethrows it.
                var currentWeb = (SPWeb)properties.Feature.Parent;
                var siteCreationManager = new SiteCreation();
                // The role definitions and groups are created for the web's URL, not for the SPWeb
                // object itself.
                siteCreationManager.CreateCustomRoleDefinitionsGroups(currentWeb.Url);
                Logger.Debug("Exiting CreateRolesFeatureReceiver FeatureActivated");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while creating custom role definitions and groups", ex);
                throw ex;
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("CreateRolesFeatureReceiver FeatureDeactivating invoked");
                var currentWeb = (SPWeb)properties.Feature.Parent;
                // Lists are removed by title only. Role definitions and groups created on
                // activation are left in place.
                SPCommonFunctions.DeleteListFromSite(currentWeb.Url, "QUERY Developer Metadata");
                SPCommonFunctions.DeleteListFromSite(currentWeb.Url, "TRANSACTION Developer Metadata");
                Logger.Debug("Exiting CreateRolesFeatureReceiver FeatureDeactivating");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while deactivating CreateRolesFeatureReceiver", ex);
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
