using Core.FE.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces
{
    /// <summary>
    /// Use this manager to save/load recieved push notifications from FCM.
    /// Save notification only if needed and app settings enabled to save notifications.
    /// </summary>
    public interface INotificationsManager
    {
        /// <summary>
        /// Event called when saved notification are changed, means new ones has been added.
        /// </summary>
        event EventHandler NotificationsChanged;

        /// <summary>
        /// Get all notifications ordered by timestamp descending.
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<PushNotification>> GetAllNotifications();

        /// <summary>
        /// Save notification.
        /// </summary>
        /// <param name="notification"></param>
        /// <returns></returns>
        Task<bool> AddNotification(PushNotification notification);

        /// <summary>
        /// Removes all saved notifications and reports the outcome as a bool, in the same way as
        /// AddNotification.
        /// </summary>
        Task<bool> ClearNotifications();
    }
}
