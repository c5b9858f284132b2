using System;
using System.Diagnostics.CodeAnalysis;

namespace Core.Utilities.Abstractions.Interfaces
{
    public interface IExceptionHandler
    {
        /// <summary>
        /// Callers must not pass null here (DisallowNull).
        /// </summary>
        void Handle([DisallowNull] Exception ex);
    }
}
