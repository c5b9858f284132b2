/*
 * Pop-up view model that asks whether to update the app and returns a nullable bool: true from the
 * update command and false from cancel. Initialize pushes an "AppUpdateStatus" navigation
 * parameter into a subject, and IsForceUpdate derives from it, being true only for RequiredUpdate.
 * On a new navigation the current version and build are read from VersionTracking. Both commands
 * use NoCommandsIsExecuting as their can-execute and are registered as non-parallel.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Core.FE.Utilities.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Extensions;
using Splat;
using Xamarin.Forms;
using static System.Reactive.Linq.Observable;
using static ReactiveUI.ReactiveCommand;
using PrinoTec.Shared.Enums;
using Xamarin.Essentials;

namespace StoreApp.Forms.ViewModels.PopUps
{
    public sealed class UpdateChoiceSelectorPopUpViewModel : ReactivePageViewModel, IResultPageViewModel<bool?>, INavigatedAware
    {
        #region Fields
        private readonly IPopUpService _popUpService;
        /// <summary>
        /// Starts at null and replays the latest status to new subscribers, so a deferred
        /// subscriber still sees a status pushed earlier in Initialize.
        /// </summary>
        private readonly BehaviorSubject<AppUpdateStatus?> _appUpdateStatusObs;
        private readonly ObservableAsPropertyHelper<bool> _isForceUpdateOaph;
        #endregion

        #region Properties
        public bool IsForceUpdate => _isForceUpdateOaph.Value;

        [Reactive]
        public string CurrentVersion { get; private set; }

        [Reactive]
        public string CurrentBuild { get; private set; }

        public ReactiveCommand<Unit, Unit> UpdateCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        #endregion

        #region Constructors
        public UpdateChoiceSelectorPopUpViewModel(IExceptionHandler exceptionHandler, ICultureManager cultureManager, INavigationService navigationService, IPopUpService popUpService)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            _appUpdateStatusObs = new BehaviorSubject<AppUpdateStatus?>(default);
            _popUpService = popUpService;

            // A null status and every status other than RequiredUpdate map to false.
            var isForceUpdateObs = _appUpdateStatusObs.Select(appUpdateStatus =>
            {
                return appUpdateStatus switch
                {
                    AppUpdateStatus.RequiredUpdate => true,
                    AppUpdateStatus.OptionalUpdate => false,
                    AppUpdateStatus.AppUpdateCheckFailed => false,
                    _ => false,
                };
            });
            // With deferSubscription, the status stream is only subscribed when IsForceUpdate is
            // first read. Until then, and while no status has arrived, the value is false.
            _isForceUpdateOaph = isForceUpdateObs.ToProperty(this, nameof(IsForceUpdate), initialValue: false, deferSubscription: true).DisposeWith(Disposal);
            _isForceUpdateOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            UpdateCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            CancelCommand = ReactiveCommand.CreateFromTask(ExecuteCancelCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            CancelCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            RegisterNonParallelCommands(UpdateCommand, CancelCommand);

            // The subject is disposed together with the view model.
            Disposal.Add(_appUpdateStatusObs);
        }
        #endregion

        #region Commands        
        private async Task ExecuteUpdateCommand()
        {
            await _popUpService.Dismiss<bool?>(DismissToken, true);
        }

        private async Task ExecuteCancelCommand()
        {
            // Cancel returns false rather than null, so the caller gets an explicit refusal.
            await _popUpService.Dismiss<bool?>(DismissToken, false);
        }
        #endregion

        #region State methods        
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            base.Initialize(parameters);

            _popUpService.SetDismissToken((IResultPageViewModel<bool?>)this, parameters);

            // If the parameter is missing, the subject keeps null and IsForceUpdate stays false.
            if (parameters.TryGetValue("AppUpdateStatus", out AppUpdateStatus? appUpdateStatus))
                _appUpdateStatusObs.OnNext(appUpdateStatus);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Version and build are read only on a new navigation, not when returning to the
            // pop-up.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                CurrentVersion = VersionTracking.CurrentVersion;
                CurrentBuild = VersionTracking.CurrentBuild;
            }
        }
        #endregion

        #region IResultPageViewModel
        /// <summary>
        /// The pop-up service fills this token during Initialize, and both commands read it when
        /// they dismiss.
        /// </summary>
        public IDismissToken<bool?> DismissToken { get; set; }
        #endregion
    }
}
