/*
 * Event arguments that hand the updated user settings object to subscribers.
 */
using System;
using PrinoTec.Shared.Managers.Abstractions.Models;

namespace PrinoTec.Shared.Events.OnlineStore;

public sealed class UserSettingsUpdatedEventArgs : EventArgs
{
    public UserSettingsUpdatedEventArgs(UserSettings userSettings)
    {
        UserSettings = userSettings;
    }

    public UserSettings UserSettings { get; }
}
