using System;

namespace MelriTro.Workflow.Shared.Common
{
    /// <summary>
    /// Wrapper for the cached value of the parameters. Enables expiry on each key so
    /// settings will be refreshed periodically.
    /// </summary>
    public class ScopedCacheItem
    {
        private string item;
        private DateTime expiry;

        public ScopedCacheItem(string theItem, DateTime theExpiry)
        {
            item = theItem;
            expiry = theExpiry;
        }

        public string Item
        {
            get
            {
                return item;
            }
        }

        public DateTime Expiry
        {
            get
            {
                return expiry;
            }
        }
    }
}
