using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Models;
using System;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces
{
    /// <summary>
    /// Settings are read and written as one whole UserSettings object, so UpdateSettings takes the
    /// complete settings rather than a single changed field.
    /// </summary>
    public interface IUserSettingsManager
    {
        /// <summary>
        /// Event for sending user settings updates.
        /// </summary>
        event EventHandler<UserSettingsUpdatedEventArgs> UserSettingsUpdated;

        /// <summary>
        /// Get user settings.
        /// </summary>
        /// <returns></returns>
        Task<UserSettings> GetSettings();

        /// <summary>
        /// Update user settings.
        /// </summary>
        /// <param name="userSettings"></param>
        /// <returns></returns>
        Task UpdateSettings(UserSettings userSettings);

        /// <summary>
        /// Logs out removing all user settings.
        /// </summary>
        /// <returns></returns>
        Task Logout();
    }
}
