/*
 * Builds a multi-line text dump of an exception and its whole InnerException chain. For each
 * level, ToCompleteExceptionStringDump writes the same block in a fixed order: the common
 * properties, then lines for the exception's specific type, then the indented stack trace. All
 * helpers append to the same StringBuilder and prefix each line with a shared indent builder. That
 * indent grows by four spaces per inner level. An AggregateException is not written itself; each
 * of its inner exceptions is dumped by a separate recursive call, and the dumps are joined with
 * newlines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Core.FE.Exceptions;
using EnumsNET;
using Xamarin.Forms.Xaml;
namespace Core.FE.XAM.Extensions
{
    public static class ExceptionExtensions
    {
        [return: NotNull]
        public static string ToCompleteExceptionStringDump([AllowNull] this Exception exception)
        {
            // list holds each exception already written, and b counts visits to ones written
            // before; together they bound a chain whose InnerException links lead back to earlier
            // exceptions.
            List<Exception> list = new List<Exception>();
            byte b = 0;
            // A null exception returns an empty string before any builder is used.
            if (exception == null)
            {
                return string.Empty;
            }
            if (!(exception is AggregateException ex))
            {
                StringBuilder exceptionsStringBuilder = new StringBuilder();
                // Indent prefix shared with every helper: empty for the outermost exception and
                // four spaces longer per inner level, so depth 2 lines start with eight spaces.
                StringBuilder currentIndentStringBuilder = new StringBuilder(string.Empty);
                Exception ex3 = exception;
                while (ex3 != null)
                {
                    ex3 = ex3.Demystify();
                    // The test runs before writing, so revisited exceptions are still written and
                    // counted until b reaches 10, after which no further block is written; b never
                    // exceeds 10, so the checked add cannot overflow.
                    if (b >= 10)
                    {
                        break;
                    }
                    // These three calls fix the block layout: common fields, then type-specific
                    // fields, then the stack trace.
                    AddExceptionProperties(ex3, exceptionsStringBuilder, currentIndentStringBuilder);
                    AddDerivedExceptionProperties(ex3, exceptionsStringBuilder, currentIndentStringBuilder);
                    AddExceptionStackTrace(ex3, exceptionsStringBuilder, currentIndentStringBuilder);
                    if (!list.Contains(ex3))
                    {
                        list.Add(ex3);
                    }
                    else
                    {
                        b = (byte)checked(b + 1);
                    }
                    ex3 = ex3.InnerException;
                    // The indent grows only after the block is written, so the inner exception's
                    // block sits four spaces deeper than its outer one.
                    currentIndentStringBuilder.Append("    ");
                }
                return exceptionsStringBuilder.ToString();
            }
            // Each inner exception restarts at zero indentation, and nested aggregates recurse
            // again; an aggregate with no inner exceptions yields an empty string.
            return string.Join(Environment.NewLine, (from innerException in ex.Demystify().InnerExceptions
                                                     select innerException.ToCompleteExceptionStringDump()).ToArray());
        }

        /// <summary>
        /// Writes lines for at most one exception family, chosen by the first matching test in this
        /// chain, so order decides which helper runs for a type matching several tests;
        /// ArgumentOutOfRangeException alone gets two helpers, its own and ArgumentException's.
        /// </summary>
        private static void AddDerivedExceptionProperties([DisallowNull] Exception currentException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            if (currentException is ArgumentException ex)
            {
                AddArgumentExceptionProperties(ex, exceptionsStringBuilder, currentIndentStringBuilder);
                if (currentException is ArgumentOutOfRangeException ex2)
                {
                    AddArgumentOutOfRangeExceptionProperties(ex2, exceptionsStringBuilder, currentIndentStringBuilder);
                }
            }
            else if (currentException is BadImageFormatException ex3)
            {
                AddBadImageFormatExceptionProperties(ex3, exceptionsStringBuilder, currentIndentStringBuilder);
            }
            else if (currentException is TypeLoadException ex4)
            {
                AddTypeLoadExceptionProperties(ex4, exceptionsStringBuilder, currentIndentStringBuilder);
            }
            else if (currentException is TypeInitializationException ex5)
            {
                AddTypeInitializationExceptionProperties(ex5, exceptionsStringBuilder, currentIndentStringBuilder);
            }
            else if (currentException is OperationCanceledException ex6)
            {
                // Derived types such as TaskCanceledException also take this branch.
                AddOperationCanceledExceptionProperties(ex6, exceptionsStringBuilder, currentIndentStringBuilder);
            }
            else if (currentException is SocketException ex7)
            {
                AddSocketExceptionProperties(ex7, exceptionsStringBuilder, currentIndentStringBuilder);
            }
            else if (currentException is XamlParseException ex8)
            {
                AddXamlParseExceptionProperties(ex8, exceptionsStringBuilder, currentIndentStringBuilder);
            }
            else if (currentException is BaseException ex9)
            {
                AddBaseExceptionProperties(ex9, exceptionsStringBuilder, currentIndentStringBuilder);
            }
            else if (currentException is HttpRequestException ex10)
            {
                AddHttpRequestExceptionProperties(ex10, exceptionsStringBuilder, currentIndentStringBuilder);
            }
            else if (currentException is WebException ex11)
            {
                AddWebExceptionProperties(ex11, exceptionsStringBuilder, currentIndentStringBuilder);
            }
        }

        /// <summary>
        /// Writes the fields every exception has, one per line, each prefixed by the current
        /// indent.
        /// </summary>
        private static void AddExceptionProperties([DisallowNull] Exception currentException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            // The time comes from the local clock while the dump is built, read again for each
            // level.
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}Exception Time : {DateTime.Now}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}Exception Type : {currentException.GetType().FullName}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}Message : {currentException.Message}{Environment.NewLine}");
            // A null Source formats as an empty value after the label.
            exceptionsStringBuilder.Append(string.Format("{0}Source : {1}{2}", currentIndentStringBuilder, currentException.Source, Environment.NewLine));
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}Data :");
            // Empty Data stays on the label line as "Data : No Data"; otherwise each key and value
            // gets its own line, four spaces deeper than the label.
            if (currentException.Data.Count == 0)
            {
                exceptionsStringBuilder.Append(" " + "No Data" + Environment.NewLine);
            }
            else
            {
                exceptionsStringBuilder.Append(Environment.NewLine);
                foreach (DictionaryEntry item in currentException.Data)
                {
                    exceptionsStringBuilder.Append($"{currentIndentStringBuilder}    ");
                    exceptionsStringBuilder.Append($"{item.Key} : {item.Value}{Environment.NewLine}");
                }
            }
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}HelpLink : ");
            // A null, empty or whitespace HelpLink is replaced by the placeholder text so the line
            // is never blank.
            exceptionsStringBuilder.Append(string.IsNullOrWhiteSpace(currentException.HelpLink) ? "No HelpLink" : currentException.HelpLink);
            exceptionsStringBuilder.Append(Environment.NewLine);
            exceptionsStringBuilder.Append(string.Format("{0}HResult  : {1}{2}", currentIndentStringBuilder, currentException.HResult, Environment.NewLine));
        }

        #region Derived Exceptions

        private static void AddArgumentExceptionProperties([DisallowNull] ArgumentException argumentException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}ArgumentException Message : {argumentException.Message}{Environment.NewLine}");
            // A null ParamName prints as an empty value.
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}ArgumentException ParamName : {argumentException.ParamName}{Environment.NewLine}");
        }

        private static void AddArgumentOutOfRangeExceptionProperties([DisallowNull] ArgumentOutOfRangeException argumentOutOfRangeException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            // A null ActualValue prints as an empty value.
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}ArgumentOutOfRangeException ActualValue : {argumentOutOfRangeException.ActualValue}{Environment.NewLine}");
        }

        private static void AddBadImageFormatExceptionProperties([DisallowNull] BadImageFormatException badImageFormatException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}BadImageFormatException FusionLog : {badImageFormatException.FusionLog}{Environment.NewLine}");
        }

        private static void AddTypeLoadExceptionProperties([DisallowNull] TypeLoadException typeLoadException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}TypeLoadException Message : {typeLoadException.Message}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}TypeLoadException TypeName : {typeLoadException.TypeName}{Environment.NewLine}");
        }

        private static void AddTypeInitializationExceptionProperties([DisallowNull] TypeInitializationException typeInitializationException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}TypeInitializationException TypeName : {typeInitializationException.TypeName}{Environment.NewLine}");
        }

        private static void AddOperationCanceledExceptionProperties([DisallowNull] OperationCanceledException operationCanceledException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}OperationCanceledException CancellationToken.CanBeCanceled : {operationCanceledException.CancellationToken.CanBeCanceled}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}OperationCanceledException CancellationToken.IsCancellationRequested : {operationCanceledException.CancellationToken.IsCancellationRequested}{Environment.NewLine}");
        }

        private static void AddSocketExceptionProperties([DisallowNull] SocketException socketException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}SocketException Message : {socketException.Message}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}SocketException ErrorCode : {socketException.ErrorCode}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}SocketException SocketErrorCode : {socketException.SocketErrorCode}{Environment.NewLine}");
        }

        private static void AddXamlParseExceptionProperties([DisallowNull] XamlParseException xamlParseException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            // XmlInfo gives the line and column in the XAML source where parsing failed.
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}XamlParseException LineNumber : {xamlParseException.XmlInfo.LineNumber}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}XamlParseException LinePosition : {xamlParseException.XmlInfo.LinePosition}{Environment.NewLine}");
        }

        private static void AddBaseExceptionProperties([DisallowNull] BaseException businessException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            // The labels name an ErrorResponse, but the four values are read directly from the
            // exception's own properties.
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}BaseException ErrorResponse.ErrorCode : {businessException.ErrorCode}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}BaseException ErrorResponse.ErrorTitle : {businessException.ErrorTitle}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}BaseException ErrorResponse.ErrorMessage : {businessException.ErrorMessage}{Environment.NewLine}");
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}BaseException ErrorResponse.ErrorDetails : {businessException.ErrorDetails}{Environment.NewLine}");
        }
        private static void AddHttpRequestExceptionProperties([DisallowNull] HttpRequestException httpRequestException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
        }

        private static void AddWebExceptionProperties([DisallowNull] WebException webException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            // AsString from EnumsNET writes the member name, for example Timeout, rather than the
            // numeric value.
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}WebException Status : {webException.Status.AsString()}{Environment.NewLine}");
        }

        #endregion Derived Exceptions

        /// <summary>
        /// Writes the StackTrace label, then every frame line indented four spaces deeper than the
        /// current block.
        /// </summary>
        private static void AddExceptionStackTrace([DisallowNull] Exception currentException, [DisallowNull] StringBuilder exceptionsStringBuilder, [DisallowNull] StringBuilder currentIndentStringBuilder)
        {
            string value = string.Empty;
            // An exception without a stack trace, such as one that was never thrown, gets only the
            // label followed by an empty line.
            if (!string.IsNullOrWhiteSpace(currentException.StackTrace))
            {
                // Splits on Environment.NewLine and prefixes each line with the indent plus four
                // spaces, so at depth 1 a frame starts with eight spaces; whitespace-only lines
                // keep only the indentation.
                value = string.Join(Environment.NewLine, from string stackTraceLine in currentException.StackTrace.Split(new string[1]
                   { Environment.NewLine },  StringSplitOptions.None)
                                                         select $"{currentIndentStringBuilder}    {(string.IsNullOrWhiteSpace(stackTraceLine) ? string.Empty : stackTraceLine)}");
            }
            exceptionsStringBuilder.Append($"{currentIndentStringBuilder}StackTrace : {Environment.NewLine}{value}{Environment.NewLine}");
        }
    }
}
