/*
 * Exception for network failures that forwards every constructor to BaseException. Passing an
 * HttpResponseMessage fills ErrorCode and ErrorMessage from its status code and reason phrase.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Core.FE.Exceptions
{
    public sealed class NetworkException : BaseException
    {
        public NetworkException()
        {}

        public NetworkException(string? message) : base(message)
        {}

        public NetworkException
        (
            string? message,

            Exception? innerException
        ) : base(message, innerException)
        {}

        public NetworkException
        (
            [DisallowNull]
            [NotNull]
            HttpResponseMessage httpResponse
        ) : base(httpResponse)
        {}
    }
}
