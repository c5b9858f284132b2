/*
 * Keeps push notifications as one list under a single storage key. Each call reads that list and
 * adds to it, sorts it or deletes it, and writes it back whole. NotificationsChanged is raised
 * after an add is saved and after a clear.
 */
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers
{
    /// <summary>
    /// Keeps the received push notifications of the current user in the app's storage.
    /// </summary>
    public sealed class NotificationsManager : INotificationsManager
    {
        private const string NotificationsKey = "Notifications";

        private readonly IStorageManager _storageManager;

        public NotificationsManager(IStorageManager storageManager)
        {
            _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
        }

        public event EventHandler? NotificationsChanged;

        public async Task<IEnumerable<PushNotification>> GetAllNotifications()
        {
            var notifications = await GetStoredNotifications().ConfigureAwait(false);

            // Newest first, returned as an array, so later changes to the stored list do not reach
            // the caller.
            return notifications.OrderByDescending(notification => notification.ReceivedTime).ToArray();
        }

        public async Task<bool> AddNotification(PushNotification notification)
        {
            if (notification == null)
                return false;

            var notifications = await GetStoredNotifications().ConfigureAwait(false);

            // Contains uses PushNotification's own equality. A notification equal to a stored one
            // is refused, and nothing is saved or raised.
            if (notifications.Contains(notification))
                return false;

            notifications.Add(notification);

            // The whole list is written back, not just the new entry.
            await _storageManager.SetItemAsync(NotificationsKey, notifications, isMultiLang: false).ConfigureAwait(false);

            NotificationsChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        public async Task<bool> ClearNotifications()
        {
            var isDeleted = await _storageManager.DeleteItemAsync(NotificationsKey, isMultiLang: false).ConfigureAwait(false);

            // Raised even when the delete reports false, for example when nothing was stored.
            NotificationsChanged?.Invoke(this, EventArgs.Empty);

            return isDeleted;
        }

        /// <summary>
        /// A missing or null entry reads as an empty list, so callers never get null.
        /// </summary>
        private async Task<List<PushNotification>> GetStoredNotifications() =>
            await _storageManager.GetItemAsync<List<PushNotification>>(NotificationsKey, isMultiLang: false).ConfigureAwait(false)
            ?? new List<PushNotification>();
    }
}
