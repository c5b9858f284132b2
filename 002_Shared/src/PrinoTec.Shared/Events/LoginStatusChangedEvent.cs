/*
 * Event arguments carrying the login action that a login status change ended in.
 */
using System;
using PrinoTec.Shared.Managers.Abstractions.Enums;

namespace PrinoTec.Shared.Events;

public sealed class LoginStatusChangedEvent : EventArgs
{
    public LoginStatusChangedEvent(LoginAction currentStatus)
    {
        CurrentStatus = currentStatus;
    }

    public LoginAction CurrentStatus { get; }
}
