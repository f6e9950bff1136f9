/*
 * Routes item deletions in its bound list through the base handler and then the shared
 * CommonEventFunctions.ItemDeleting, logging entry and exit.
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
    public class ShuttleFileDocEventHandler : SPItemEventReceiver
    {
        /// <summary>
        /// An item is being deleted.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");
            base.ItemDeleting(properties);
            // ItemDeleting is a synchronous event raised before the delete, so whatever the shared
            // routine does happens while the item still exists.
            CommonEventFunctions.ItemDeleting(properties);
            Logger.Debug("Exiting...");
        }
    }
}
