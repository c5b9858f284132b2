/*
 * Uploads a crash log kept on the device once, ten seconds after the main tabbed page is
 * initialized. Initialize starts a one-shot timer that runs ReportCrashesCommand. The command asks
 * the log service for the file path and reads the file as UTF-8. Only when that read succeeds does
 * it save the text with the app version and then delete the file. Errors are absorbed in the read,
 * in the command's exception stream and in the timer pipeline, so a failed upload never surfaces.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PrinoTec.Shared.Resources;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Prism.Navigation;
using ReactiveUI;
using Xamarin.Essentials;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed class MainTabbedPageViewModel : ReactivePageViewModel
    {
        #region Attributes

        private readonly IApplicationManager _applicationManager;
        private readonly ILogErrorService _logErrorService;

        #endregion

        #region Properties

        #region Commands

        public ReactiveCommand<Unit, Unit> ReportCrashesCommand { get; }

        #endregion

        #endregion

        #region Constructors

        public MainTabbedPageViewModel(
            Core.Utilities.Abstractions.Interfaces.IExceptionHandler exceptionHandler,
            ICultureManager cultureManager,
            INavigationService navigationService,
            IApplicationManager applicationManager,
            ILogErrorService logErrorService) : base(exceptionHandler, cultureManager, navigationService)
        {
            _applicationManager = applicationManager;
            _logErrorService = logErrorService;

            ReportCrashesCommand = ReactiveCommand.CreateFromTask(ExecuteReportCrashesCommand);
            // Empty handlers observe ThrownExceptions, so a failed run is not rethrown through
            // ReactiveUI's default exception handler; the subscription ends with Disposal.
            ReportCrashesCommand.ThrownExceptions.Subscribe(_ => { }, _ => { }).DisposeWith(Disposal);
        }

        #endregion

        #region Methods

        #region Commands

        private async Task ExecuteReportCrashesCommand()
        {
            string logFilePath = await _logErrorService.GetLogFilePath().ConfigureAwait(false);
            string logText = string.Empty;

            // This flag is set only after the read finishes, so a missing or unreadable file
            // leaves it false and the save and delete are skipped.
            bool isLogFileFound = false;

            try
            {
                logText = await File.ReadAllTextAsync(logFilePath, Encoding.UTF8).ConfigureAwait(false);
                isLogFileFound = true;
            }
            catch (Exception) { }

            if (isLogFileFound == true)
            {
                // The save runs before the delete, so the file is removed only when SaveLog
                // completes without throwing; otherwise it stays on disk for the next attempt.
                await _logErrorService.SaveLog(logText, _applicationManager.Version).ConfigureAwait(false);
                await _logErrorService.DeleteLogFile().ConfigureAwait(false);
            }
           
        }

        #endregion

        #region Navigation

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // The due time is absolute, ten seconds from now, and fires once. SelectMany runs the
            // command, and Catch turns any error into a single Unit so the bare Subscribe never
            // receives OnError.
            Observable.Timer(DateTimeOffset.UtcNow + TimeSpan.FromSeconds(10))
                .SelectMany(_ => ReportCrashesCommand.Execute())
                .Catch<Unit, Exception>(_ => Observable.Return(Unit.Default))
                .Subscribe();
        }
        
        #endregion

        #endregion
    }
}
