/*
 * Exception for business-rule failures. Its four-argument constructor first lets BaseException
 * take the code and reason phrase from the response. It then overwrites ErrorCode, ErrorMessage
 * and ErrorDetails with the given values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Core.FE.Exceptions
{
    public sealed class BusinessException : BaseException
    {
        public BusinessException()
        { }

        public BusinessException
        (
            string? message
        ) : base(message)
        { }

        public BusinessException
        (
            string? message,

            Exception? innerException
        ) : base(message, innerException)
        { }

        #region Constructors

        public BusinessException
        (
            int errorCode,

            [AllowNull]
            string errorMessage,

            [AllowNull]
            string errorDetails,

            [AllowNull]
            HttpResponseMessage httpResponseMessage
        ) : base(httpResponseMessage)
        {
            // Runs after the base constructor, so these values win; a null errorMessage replaces
            // the response's reason phrase with null.
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ErrorDetails = errorDetails;
        }

        #endregion
    }
}
