/*
 * Turns exceptions raised anywhere in the app into crash reports and reactions the user can see.
 * Handle unwraps AggregateException and inner-exception chains. It then passes each distinct
 * exception, innermost first, to HandleInner, which reports it and picks a reaction by type: an
 * alert, navigation to the authentication route, silence, or a network-issue queue.
 * ProcessException collects connection and timeout failures in static state shared by every
 * instance. After a two-second window it shows at most one alert per issue type, so a burst of
 * failed requests yields one message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Core.Enums;
using Core.Extensions;
using Core.FE.Exceptions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Resources;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.XAM.Extensions;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace StoreApp.Forms.Handlers
{
    public sealed class ExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// Selects which batched alert ProcessException shows: Internet leads to the no-connection
        /// message, Server to the service-unavailable message.
        /// </summary>
        private enum NetworkIssueType
        {
            Internet = 0,
            Server = 1
        }

        /// <summary>
        /// Holds pending network failures keyed by issue type. It is static, so every instance
        /// feeds the same window. Only the presence of a key is read; the stored arrays are
        /// discarded when the window closes.
        /// </summary>
        private static readonly ConcurrentDictionary<NetworkIssueType, ImmutableArray<Exception>> _exceptions = new();

        /// <summary>
        /// True while a two-second window is open. The first failure to find it false opens the
        /// window, and later ones only add to _exceptions.
        /// </summary>
        private static bool _isWatchingExceptions = false;

        private readonly IApplicationManager _applicationManager;

        /// <summary>
        /// Its Value is read only when an AuthorizationException needs a redirect, so other errors
        /// never resolve the navigation service.
        /// </summary>
        private readonly Lazy<INavigationService> _navigationService;

        private readonly IPageDialogService _pageDialogService;

        private readonly ICrashesService _crashesService;

        public ExceptionHandler(IApplicationManager applicationManager, Lazy<INavigationService> navigationService, IPageDialogService pageDialogService, ICrashesService crashesService)
        {
            _applicationManager = applicationManager;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _crashesService = crashesService;
        }

        /// <summary>
        /// Reports one exception and reacts by its type. It is async void, so Handle starts it
        /// without waiting for it, and each dialog or navigation call is marshalled to the main
        /// thread.
        /// </summary>
        private async void HandleInner(Exception ex)
        {
            bool isDebugMode;

            // Only Dev counts as debug mode; QA, Prod and any other value give false. Here the
            // flag adds detail to the generic fallback message and leaves out the server's text in
            // the internal-error message.
            switch (_applicationManager.Environment)
            {
                case BuildEnvironment.Dev:
                    isDebugMode = true;
                    break;
                case BuildEnvironment.QA:
                    isDebugMode = false;
                    break;
                case BuildEnvironment.Prod:
                    isDebugMode = false;
                    break;
                default:
                    isDebugMode = false;
                    break;
            }

            // Every exception is reported before any case runs, including those that get no
            // dialog, such as ObjectDisposedException.
            _crashesService.Report(ex, ImmutableDictionary<string, string>.Empty);

            // Cases are tried in order and the first match wins. TaskCanceledException derives
            // from OperationCanceledException, so its case must stay above the
            // OperationCanceledException case.
            switch (ex)
            {
                case BusinessException businessException:
                    businessException.ToCompleteExceptionStringDump();
                    await MainThread.InvokeOnMainThreadAsync(() => _pageDialogService.DisplayAlertAsync(_applicationManager.Name, $"{businessException.ErrorMessage} - ({businessException.ErrorCode})", AppResources.ok)).ConfigureAwait(false);
                    break;
                case AuthorizationException authorizationException:
                    authorizationException.ToCompleteExceptionStringDump();
                    // With no authentication route configured, the error is only reported and
                    // dumped, and the user sees nothing.
                    if (!string.IsNullOrWhiteSpace(_applicationManager.AuthenticationRoute))
                        await MainThread.InvokeOnMainThreadAsync(() => _navigationService.Value.NavigateAsync(_applicationManager.AuthenticationRoute, null, true)).ConfigureAwait(false);
                    break;
                case InternalServerErrorException internalServerErrorException:
                    internalServerErrorException.ToCompleteExceptionStringDump();

                    // Example: outside Dev with ErrorMessage "timeout", the text is the
                    // internal-error resource followed by " (timeout)". In Dev, or when
                    // ErrorMessage is blank, it is the resource alone. The error code is appended
                    // after either form.
                    var message = isDebugMode
                        ? AppResources.internalServiceError
                        : string.IsNullOrWhiteSpace(internalServerErrorException.ErrorMessage)
                            ? AppResources.internalServiceError
                            : $"{AppResources.internalServiceError} ({internalServerErrorException.ErrorMessage})";

                    await MainThread.InvokeOnMainThreadAsync(() => _pageDialogService.DisplayAlertAsync(internalServerErrorException.ErrorTitle, $"{message} - ({internalServerErrorException.ErrorCode})", AppResources.ok)).ConfigureAwait(false);
                    break;
                case NetworkException networkException:
                    networkException.ToCompleteExceptionStringDump();
                    // Connection failures are queued for the batched alert rather than shown at
                    // once, and the returned task is not awaited here.
                    ProcessException(NetworkIssueType.Internet, networkException).Forget();
                    break;
                case WebException webException:
                    webException.ToCompleteExceptionStringDump();
                    ProcessException(NetworkIssueType.Internet, webException).Forget();
                    break;
                case BaseException someOtherBaseException:
                    someOtherBaseException.ToCompleteExceptionStringDump();
                    await MainThread.InvokeOnMainThreadAsync(() => _pageDialogService.DisplayAlertAsync(_applicationManager.Name, $"{someOtherBaseException.ErrorMessage} - ({someOtherBaseException.ErrorCode})", AppResources.ok)).ConfigureAwait(false);
                    break;
                case TaskCanceledException taskCanceledException:
                    taskCanceledException.ToCompleteExceptionStringDump();
                    ProcessException(NetworkIssueType.Server, taskCanceledException).Forget();
                    break;
                // Matches only when the inner exception's type is exactly
                // OperationCanceledException. A subclass such as TaskCanceledException fails the
                // GetType comparison, so such a timeout goes on to the later cases.
                case TimeoutException timeoutException when timeoutException.InnerException != null && timeoutException.InnerException.GetType() == typeof(OperationCanceledException):
                    timeoutException.ToCompleteExceptionStringDump();
                    ProcessException(NetworkIssueType.Server, timeoutException).Forget();
                    break;
                case HttpRequestException httpRequestException:
                    httpRequestException.ToCompleteExceptionStringDump();
                    ProcessException(NetworkIssueType.Internet, httpRequestException).Forget();
                    break;
                case SocketException socketException:
                    socketException.ToCompleteExceptionStringDump();
                    ProcessException(NetworkIssueType.Internet, socketException).Forget();
                    break;
                case OperationCanceledException operationCanceledException:
                    operationCanceledException.ToCompleteExceptionStringDump();
                    ProcessException(NetworkIssueType.Server, operationCanceledException).Forget();
                    break;
                // Only dumped; no dialog is shown.
                case ObjectDisposedException objectDisposedException:
                    objectDisposedException.ToCompleteExceptionStringDump();
                    break;
                default:
                    string outerMessage = ex.Message;
                    string baseMessage = ex.GetBaseException().Message;

                    // An exception of no known network type still counts as an Internet issue in
                    // three cases: its outer or innermost message mentions cancellation, or it
                    // mentions a closed socket, or its runtime type name contains one of the
                    // listed Java I/O or socket type names. Such platform exceptions then join the
                    // same batched alert.
                    if (outerMessage.Contains("Cancelled", StringComparison.OrdinalIgnoreCase) || outerMessage.Contains("Canceled", StringComparison.OrdinalIgnoreCase) || outerMessage.Contains("Socket closed", StringComparison.OrdinalIgnoreCase) || baseMessage.Contains("Cancelled", StringComparison.OrdinalIgnoreCase) || baseMessage.Contains("Canceled", StringComparison.OrdinalIgnoreCase) || baseMessage.Contains("Socket closed", StringComparison.OrdinalIgnoreCase) || ex.GetType().FullName.Contains("Java.IO.IOException", StringComparison.OrdinalIgnoreCase) || ex.GetType().FullName.Contains("Java.Net.SocketTimeoutException", StringComparison.OrdinalIgnoreCase) || ex.GetType().FullName.Contains("Java.Net.SocketException", StringComparison.OrdinalIgnoreCase) || ex.GetType().FullName.Contains("Java.Net.ConnectException", StringComparison.OrdinalIgnoreCase))
                    {
                        ProcessException(NetworkIssueType.Internet, ex).Forget();
                        ex.ToCompleteExceptionStringDump();
                    }
                    else
                    {
                        // In Dev the alert appends the full type name and the outer message, for
                        // example "... - System.InvalidOperationException:Sequence contains no
                        // elements". Elsewhere only the resource text is shown, or an empty string
                        // if the resource is null.
                        string errorMessage = isDebugMode
                            ? AppResources.somethingWentWrong + " - " + ex.GetType().FullName + ":" + outerMessage
                            : AppResources.somethingWentWrong ?? "";

                        await MainThread.InvokeOnMainThreadAsync(() => _pageDialogService.DisplayAlertAsync(_applicationManager.Name, $"{errorMessage}", AppResources.ok)).ConfigureAwait(false);
                        ex.ToCompleteExceptionStringDump();
                    }

                    break;
            }
        }

        /// <summary>
        /// Queues ex under its issue type and opens a window if none is open. After two seconds the
        /// flag is cleared, and each issue type that received at least one exception has its
        /// entries removed and produces one alert.
        /// </summary>
        private async Task ProcessException(NetworkIssueType networkIssueType, Exception ex)
        {
            // Creates a one-element array for a new key, or appends to the existing immutable
            // array.
            _exceptions.AddOrUpdate(networkIssueType, _ => ImmutableArray.Create(ex), (_, internalExceptions) => internalExceptions.Add(ex));

            if (!_isWatchingExceptions)
            {
                _isWatchingExceptions = true;

                await Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(async _ =>
                {
                    // The flag is cleared first, so failures that arrive while these alerts are on
                    // screen can open the next window.
                    _isWatchingExceptions = false;

                    // TryRemove both tests for the pending entries and clears them, so one alert
                    // covers however many Internet failures arrived; the alert has no title.
                    if (_exceptions.TryRemove(NetworkIssueType.Internet, out var _))
                    {
                        string message = AppResources.noInternetConnectionAvailable;
                        await MainThread.InvokeOnMainThreadAsync(() => _pageDialogService.DisplayAlertAsync(null, message, AppResources.ok)).ConfigureAwait(false);
                    }

                    if (_exceptions.TryRemove(NetworkIssueType.Server, out var _))
                    {
                        string message = AppResources.serviceUnAvailableTryAgain;
                        await MainThread.InvokeOnMainThreadAsync(() => _pageDialogService.DisplayAlertAsync(null, message, AppResources.ok)).ConfigureAwait(false);
                    }
                }, TaskScheduler.Default).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The public entry point. AggregateExceptions are unwrapped recursively, so nested
        /// aggregates are flattened and each leaf chain is handled on its own.
        /// </summary>
        public void Handle([DisallowNull] Exception ex)
        {
            if (ex is AggregateException aggregateException)
            {
                foreach (Exception innerException in aggregateException.InnerExceptions)
                    Handle(innerException);

                return;
            }

            // index records each exception's depth in the chain. i counts exceptions that are
            // already in the dictionary, which happens when the chain leads back to an exception
            // seen earlier.
            uint index = 0;
            Exception? error = ex;
            Dictionary<Exception, uint> dict = new Dictionary<Exception, uint>();
            byte i = 0;
            while (error != null)
            {
                // Ten repeated hits end the walk, which keeps a chain that loops from being
                // followed forever.
                if (i >= 10)
                    break;

                if (!dict.TryAdd(error, index))
                    i++;

                error = error.InnerException;
                index++;
            }

            // Handles innermost first. For a chain where A wraps B and B wraps C, the dictionary
            // is {A:0, B:1, C:2}, and HandleInner receives C, then B, then A, each call started
            // without being awaited.
            foreach (KeyValuePair<Exception, uint> item in dict.OrderByDescending(pair => pair.Value))
                HandleInner(item.Key);
        }
    }
}
