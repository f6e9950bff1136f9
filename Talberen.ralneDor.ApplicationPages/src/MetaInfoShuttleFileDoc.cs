/*
 * Handles deletion of items in the list this receiver is bound to: after the base handler runs,
 * the event goes to the shared CommonEventFunctions.ItemDeleting with the same properties object,
 * so that routine sees this item, its list and its web.
 */
using Microsoft.SharePoint;
using System.Security.Permissions;
using System.Data.SqlClient;

using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Configuration;

using System.Diagnostics;
using Talberen.UtilityFunctions;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class MetaInfoShuttleFileDoc : SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");
            base.ItemDeleting(properties);
            CommonEventFunctions.ItemDeleting(properties);
            Logger.Debug("Exiting...");
        }
    }
}
