/*
 * Contract that builds a non-null PushNotification from a string-keyed data dictionary, which may
 * be null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Core.FE.Models;

namespace Core.FE.Utilities.Abstractions.Interfaces
{
    public interface IPushNotificationFactory
    {
        [return: NotNull]
        PushNotification Create
        (
            [AllowNull]
            IDictionary<string, object> data
        );
    }
}
