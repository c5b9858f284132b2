/*
 * Common base for the app's exceptions. It holds an optional HTTP response plus an error code,
 * title, message and details. The message-based constructors leave those fields at their defaults,
 * while the response-based constructor fills ErrorCode and ErrorMessage from the response.
 * Subclasses can reassign ErrorCode and ErrorMessage through protected setters. ErrorTitle and
 * ErrorDetails can be set only from inside this assembly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Core.FE.Exceptions
{
    public class BaseException : Exception
    {
        public HttpResponseMessage? HttpResponse { [return: MaybeNull] get; }

        public int ErrorCode { get; protected set; }

        public string ErrorTitle
        {
            [return: NotNull]
            get;

            [param: DisallowNull]
            internal set;
        }

        public string? ErrorMessage
        {
            [return: MaybeNull]
            get;

            [param: MaybeNull]
            protected set;
        }

        public string? ErrorDetails
        {
            [return: MaybeNull]
            get;

            [param: MaybeNull]
            internal set;
        }

        public BaseException()
        {}

        public BaseException
        (
            string? message
        ) : base(message)
        {}

        public BaseException
        (
            string? message,

            Exception? innerException
        ) : base(message, innerException)
        {}

        #region Constructors

        public BaseException
        (
            [AllowNull]
            HttpResponseMessage httpResponse
        )
        {
            HttpResponse = httpResponse;

            // A null response is stored as is and leaves ErrorCode at 0 and ErrorMessage null.
            if (httpResponse is null) return;

            // For example, a 401 Unauthorized response gives ErrorCode 401 and ErrorMessage
            // "Unauthorized".
            ErrorCode = (int)httpResponse.StatusCode;
            ErrorMessage = httpResponse.ReasonPhrase;
        }

        #endregion
    }
}
