/*
 * Handles item events for the list it is bound to: deletions go through the base handler and then
 * the shared CommonEventFunctions.ItemDeleting, while additions only call the base handler between
 * two log lines.
 */
using Microsoft.SharePoint;
using System.Security.Permissions;

using Talberen.ralneDor.ApplicationPages;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization.Resources;
using Microsoft.SharePoint.Administration;

using System.Diagnostics;
using Utilities = Talberen.UtilityFunctions;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class TalberenFolderEventHandler : SPItemEventReceiver
    {
        /// <summary>
        /// An item is being deleted.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");

            base.ItemDeleting(properties);
            CommonEventFunctions.ItemDeleting(properties);

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// No check runs here, so every add goes ahead as the base receiver leaves it.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");

            base.ItemAdding(properties);            

            Logger.Debug("Exiting...");
        }
    }
}
