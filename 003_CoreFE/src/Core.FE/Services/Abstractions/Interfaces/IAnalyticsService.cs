/*
 * Contract for recording a named analytics event with string key-value properties; both name and
 * properties must be non-null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Core.FE.Services.Abstractions.Interfaces
{
    public interface IAnalyticsService
    {
        void TrackEvent
        (
            [DisallowNull]
            [NotNull]
            string name,

            [DisallowNull]
            [NotNull]
            IDictionary<string, string> properties
        );
    }
}
