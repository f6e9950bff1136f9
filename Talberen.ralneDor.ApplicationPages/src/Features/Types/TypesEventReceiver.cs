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
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.Features.Types
{
    /// <summary>
    /// Types Event Receiver
    /// </summary>
    [Guid("61563ad6-34c6-443d-a5c1-35a736e52c18")]
    public class TypesEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Activates the folder content feature when the Types feature is activated.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("TalberenFolderConetnt Type FeatureActivated invoked");
                // when the Types feature is activated activate the folder content feature as it is dependent on types feature.
                SPSite oParentSite = (SPSite)properties.Feature.Parent;
                // Activates a second feature by fixed ID on the same site collection; the true
                // flag forces activation even if it is already active, so a repeat run does not
                // fail.
                oParentSite.Features.Add(new Guid("95469e79-42f1-4984-b3a2-05affe46b54c"), true);
                Logger.Debug("Exiting TalberenFolderConetnt FeatureActivated");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while creating custom TalberenFolderConetnt", ex);
                // Rethrowing makes the activation fail instead of leaving the site with only one
                // of the two features on.
                throw ex;
            }
        }

        /// <summary>
        /// To deactivate the Folder Content feature.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("TalberenFolderConetnt Type FeatureDeactivating invoked");
                SPSite oParentSite = (SPSite)properties.Feature.Parent;
                SPFeatureCollection Fcoll = oParentSite.Features;
                // The indexer returns null when the feature is not active, so removal is only
                // tried when the folder content feature is actually on.
                if (Fcoll[new Guid("95469e79-42f1-4984-b3a2-05affe46b54c")] != null)
                {
                    // Folder content is dependent on the Types feature so need to deactivate that feature as well.Otherwise we will get activation error when deactivating because folder content is still active
                    Logger.Debug("folder content Feature Activated so Deactivate it.");
                    // Runs while this feature is still active, so the folder content feature is
                    // removed before the one it depends on.
                    oParentSite.Features.Remove(new Guid("95469e79-42f1-4984-b3a2-05affe46b54c"), true);
                    
                }
                Logger.Debug("Exiting TalberenFolderConetnt FeatureDeactivating");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while FeatureDeactivating custom TalberenFolderConetnt", ex);
                throw ex;
            }
        }

        /// <summary>
        /// To install the Types 
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            // do nothing
        }

        /// <summary>
        /// To Uninstall the Types
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // do nothing
        }

    }
}
