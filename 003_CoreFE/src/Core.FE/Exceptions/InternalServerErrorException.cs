/*
 * Exception for server-side errors that adds no members of its own. Every constructor forwards to
 * BaseException. The response overload sets ErrorCode to the response's numeric status and
 * ErrorMessage to its reason phrase.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Core.FE.Exceptions
{
    public sealed class InternalServerErrorException : BaseException
    {
        public InternalServerErrorException()
        { }

        public InternalServerErrorException
        (
            string? message
        ) : base(message)
        { }

        public InternalServerErrorException
        (
            string? message,

            Exception? innerException
        ) : base(message, innerException)
        { }

        public InternalServerErrorException
        (
            [DisallowNull]
            [NotNull]
            HttpResponseMessage httpResponse
        ) : base(httpResponse)
        { }
    }
}
