/*
 * Keeps one UserSettings object under a fixed storage key with overrideCustomKey set.
 * UserSettingsUpdated is raised after each save with userSettings.Clone(), and on logout with new
 * default settings.
 */
using Core.FE.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Models;
using System;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers
{
    /// <summary>
    /// Keeps the settings of the signed-in user in the app's storage.
    /// </summary>
    public sealed class UserSettingsManager : IUserSettingsManager
    {
        // one entry for the app, outside the per-user and per-language folders: the settings say who the user is
        private const string UserSettingsKey = "UserSettings";

        private readonly IStorageManager _storageManager;

        public UserSettingsManager(IStorageManager storageManager)
        {
            _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
        }

        public event EventHandler<UserSettingsUpdatedEventArgs>? UserSettingsUpdated;

        public async Task<UserSettings> GetSettings()
        {
            // When nothing is stored, for example after Logout, a default UserSettings is returned
            // instead of null.
            var userSettings = await _storageManager.GetItemAsync<UserSettings>(UserSettingsKey, isMultiLang: false, overrideCustomKey: true).ConfigureAwait(false);

            return userSettings ?? new UserSettings();
        }

        public async Task UpdateSettings(UserSettings userSettings)
        {
            if (userSettings == null)
                throw new ArgumentNullException(nameof(userSettings));

            await _storageManager.SetItemAsync(UserSettingsKey, userSettings, isMultiLang: false, overrideCustomKey: true).ConfigureAwait(false);

            // Raised only after the storage write has finished, so a handler that reads
            // GetSettings sees the new values.
            UserSettingsUpdated?.Invoke(this, new UserSettingsUpdatedEventArgs(userSettings.Clone()));
        }

        public async Task Logout()
        {
            await _storageManager.DeleteItemAsync(UserSettingsKey, isMultiLang: false, overrideCustomKey: true).ConfigureAwait(false);

            // Subscribers get the same default settings that GetSettings returns once the entry is
            // deleted.
            UserSettingsUpdated?.Invoke(this, new UserSettingsUpdatedEventArgs(new UserSettings()));
        }
    }
}
