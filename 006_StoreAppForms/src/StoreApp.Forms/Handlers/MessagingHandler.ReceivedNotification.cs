using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace StoreApp.Forms.Handlers
{
    public sealed partial class MessagingHandler
    {
        /// <summary>
        /// Keeps the received notification for the notifications page and shows it when it asks for an alert.
        /// </summary>
        public async Task HandleReceivedNotification(IDictionary<string, object> pushData)
        {
            if (pushData == null || pushData.Count == 0)
                return;

            // Copied with a case-insensitive comparer so "Alert" and "alert" both match later
            // lookups; keys that differ only by case make ToDictionary throw.
            var ignoreCasePushData = pushData.ToDictionary(x => x.Key,
                x => x.Value,
                StringComparer.InvariantCultureIgnoreCase);

            var notification = _pushNotificationFactory.Create(ignoreCasePushData);
            notification.ReceivedTime = DateTime.Now;

            // Stored before the alert, because the alert task can wait until the dialog is
            // dismissed.
            await _notificationsManager.AddNotification(notification).ConfigureAwait(false);

            await HandleAlert(ignoreCasePushData).ConfigureAwait(true);
        }
    }
}
