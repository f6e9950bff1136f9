/*
 * Adds SPListItem extension overloads that save an item and can optionally suppress event
 * receivers while the save runs. A private SPItemEventReceiver subclass exists only to make
 * DisableEventFiring and EnableEventFiring callable from these helpers. When suppression is asked
 * for, each overload disables firing, saves, and re-enables firing in a finally block, so an
 * exception during the save still restores event firing. When doNotFireEvents is false, the call
 * goes straight to the matching SPListItem method.
 */
using Microsoft.SharePoint;


namespace Talberen.ralneDor.ApplicationPages.Common
{
    public static class SPListItemExtensions
    {
        private class SPItemEventReceiverHandling : SPItemEventReceiver
        {
            public SPItemEventReceiverHandling()
                : base()
            { }

            public void DisableEventFiring()
            {
                base.DisableEventFiring();
            }

            public void EnableEventFiring()
            {
                base.EnableEventFiring();
            }
        }

        public static void Update(this SPListItem item, bool doNotFireEvents)
        {
            var helper = new SPItemEventReceiverHandling();

            if (doNotFireEvents)
            {
                try
                {
                    helper.DisableEventFiring();
                    item.Update();
                }
                finally
                {
                    helper.EnableEventFiring();
                }
            }
            else
            {
                item.Update();
            }
        }

        public static void SystemUpdate(this SPListItem item, bool incrementListItemVersion, bool doNotFireEvents)
        {
            var helper = new SPItemEventReceiverHandling();

            if (doNotFireEvents)
            {
                // Only this overload turns on AllowUnsafeUpdates for the item's web, and it sets
                // it back to false after firing is re-enabled.
                item.Web.AllowUnsafeUpdates = true;
                try
                {
                    helper.DisableEventFiring();
                    // incrementListItemVersion decides whether SystemUpdate creates a new item
                    // version; SystemUpdate saves without changing the modified-by and
                    // modified-time fields.
                    item.SystemUpdate(incrementListItemVersion);
                }
                finally
                {
                    helper.EnableEventFiring();
                }
                item.Web.AllowUnsafeUpdates = false;
            }
            else
            {
                item.SystemUpdate(incrementListItemVersion);
            }
        }

        public static void SystemUpdate(this SPListItem item, bool doNotFireEvents)
        {
            var helper = new SPItemEventReceiverHandling();

            if (doNotFireEvents)
            {
                try
                {
                    helper.DisableEventFiring();
                    item.SystemUpdate();
                }
                finally
                {
                    helper.EnableEventFiring();
                }
            }
            else
            {
                item.SystemUpdate();
            }
        }
    }
}
