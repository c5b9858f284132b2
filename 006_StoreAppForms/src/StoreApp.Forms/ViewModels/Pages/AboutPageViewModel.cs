/*
 * Page view model that fills three bindable text properties when the page is initialized: the
 * application name and version come from the injected application manager, and the build comes
 * from the platform. The values are read once, after the base initialization has run, and are not
 * refreshed while the page stays open.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.Managers;
using Core.FE.Utilities.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Essentials;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed class AboutPageViewModel : ReactivePageViewModel
    {
        #region Fields
        private readonly IApplicationManager _applicationManager;
        #endregion

        #region Properties
        [Reactive]
        public string AppName { get; set; }

        [Reactive]
        public string Version { get; set; }

        [Reactive]
        public string Build { get; set; }
        #endregion

        #region Constructors
        public AboutPageViewModel(IExceptionHandler exceptionHandler, ICultureManager cultureManager, INavigationService navigationService, IApplicationManager applicationManager)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            _applicationManager = applicationManager;
        }
        #endregion

        #region State methods
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            AppName = _applicationManager.Name;
            Version = _applicationManager.Version;
            // The build string comes from Xamarin.Essentials AppInfo, not from the application
            // manager, so it reflects the installed package.
            Build = AppInfo.BuildString;
        }
        #endregion
    }
}
