/*
 * Carries an item code with its favorite flag before and after a change, so handlers can use
 * IsStatusChanged to ignore events where the flag did not move.
 */
using System;

namespace PrinoTec.Shared.Events;

public sealed class FavoriteItemStatusChangedEvent : EventArgs
{
    public FavoriteItemStatusChangedEvent(string code, bool oldStatus, bool newStatus)
    {
        Code = code;
        OldStatus = oldStatus;
        NewStatus = newStatus;
    }

    public string Code { get; }

    public bool OldStatus { get; }
    public bool NewStatus { get; }

    public bool IsStatusChanged => OldStatus != NewStatus;
}
