/*
 * Exception for authorization failures that adds no members of its own. Every constructor forwards
 * straight to BaseException. The HttpResponseMessage overload lets the base copy the response's
 * numeric status into ErrorCode and its reason phrase into ErrorMessage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Core.FE.Exceptions
{
    public sealed class AuthorizationException : BaseException
    {
        public AuthorizationException()
        { }

        public AuthorizationException
        (
            string? message
        ) : base(message)
        { }

        public AuthorizationException
        (
            string? message,

            Exception? innerException
        ) : base(message, innerException)
        { }

        public AuthorizationException
        (
            [DisallowNull]
            [NotNull]
            HttpResponseMessage httpResponse
        ) : base(httpResponse)
        { }
    }
}
