/*
 * Immutable event payload pairing a free-text value with a LicenseStatusType. Both are fixed by
 * the constructor and exposed through getters only.
 */
using System;

namespace Talberen.Core.ClientData
{
    /// <summary>
    /// License status changed event arguments class
    /// </summary>
    public class LicenseStatusChangedEventArgs: EventArgs
    {
        #region Member Variables

        /// <summary>
        /// Stored exactly as passed; a null value is accepted and returned unchanged by EventData.
        /// </summary>
        private string eventData;
        private LicenseStatusType eventType;

        #endregion

        #region Constuctors

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        public LicenseStatusChangedEventArgs(string eventData, LicenseStatusType eventType)
        {
            this.eventType = eventType;
            this.eventData = eventData;
        }

        #endregion


        #region Properties
        /// <summary>
        /// Event Data
        /// </summary>
        public string EventData
        {
            get
            {
                return eventData;
            }
        }

        /// <summary>
        /// Event Type
        /// </summary>
        public LicenseStatusType EventType
        {
            get
            {
                return eventType;
            }
        }

        #endregion
    }
}
