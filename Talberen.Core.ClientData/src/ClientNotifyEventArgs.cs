/*
 * Event arguments carrying a notification payload (message and success flag) plus its event type.
 */
using System;

namespace Talberen.Core.ClientData
{
    public class ClientNotifyEventArgs: EventArgs
    {
        public ClientNotifyEventArgs()
        { }
        public ClientNotificationData EventData { get; set; }
        public ClientNotifyEventType EventType { get; set; }
    }
}
