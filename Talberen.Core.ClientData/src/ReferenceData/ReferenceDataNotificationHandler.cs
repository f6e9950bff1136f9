using System.ComponentModel;
using System.ComponentModel.Composition;

namespace Talberen.Core.ClientData.ReferenceData
{
    /// <summary>
    /// Notification class to raise notifications.
    /// </summary>
    public class ReferenceDataNotificationHandler : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event of ChangeRequestParameters
        ///  instance
        /// </summary>
        /// <param name="propertyName">Property Name</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // only raise event if there is a subscriber for PropertyChange
            // check for null
            if (PropertyChanged != null)
            {
                // The handler runs synchronously on the caller's thread, with this object as
                // sender.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
