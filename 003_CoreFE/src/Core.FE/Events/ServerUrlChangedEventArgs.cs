/*
 * Carries no data; the event only signals that the server URL changed.
 */
using System;

namespace Core.FE.Events {
    public sealed class ServerUrlChangedEventArgs : EventArgs {
    }
}
