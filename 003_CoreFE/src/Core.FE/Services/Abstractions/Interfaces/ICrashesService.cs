/*
 * Contract for crash reporting: set an optional, possibly null user id, and report an exception
 * with non-null string properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Core.FE.Services.Abstractions.Interfaces
{
    public interface ICrashesService
    {
        void SetUserId
        (
            [AllowNull]
            string userId
        );

        void Report
        (
            [DisallowNull]
            [NotNull]
            Exception ex,

            [DisallowNull]
            [NotNull]
            IDictionary<string, string> properties
        );
    }
}
