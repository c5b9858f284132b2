/*
 * Dims the home page's sections view whenever any of six view-model commands cannot execute, and
 * restores it when all of them can. The constructor reads the inactive opacity from application
 * resources and merges the commands' CanExecute streams into one flag. It applies that flag to the
 * sections view on the main thread and ties the subscription's lifetime to the page's view
 * bindings.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.FE.XAM.Prism.Utilities;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using StoreApp.Forms.ViewModels.Pages;
using Core.Utilities.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Pages.Reactive;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#pragma warning disable SA1601

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class HomePage : ReactiveTabbedContentPage<HomePageViewModel>
    {
        public HomePage(IExceptionHandler exceptionHandler)
        {
            if (exceptionHandler == null)
            {
                throw new ArgumentNullException(nameof(exceptionHandler));
            }

            this.InitializeComponent();

            // The cast throws if the application resource is not a double.
            double inactiveOpacity = (double)Xamarin.Forms.Application.Current.Resources["InactiveOpacity"];

            var commandCanExecutes = new IObservable<bool>[]
            {
                this.WhenAnyObservable(x => x.ViewModel.GoToResultsFromBannerItemCommand.CanExecute),
                this.WhenAnyObservable(x => x.ViewModel.GoToResultsFromProductsCriteriaSectionCommand.CanExecute),
                this.WhenAnyObservable(x => x.ViewModel.GoToItemDetailsFromProductCriteriaItemCommand.CanExecute),
                this.WhenAnyObservable(x => x.ViewModel.ToggleFavoriteStatusCommand.CanExecute),
                this.WhenAnyObservable(x => x.ViewModel.AddToCartCommand.CanExecute),
                this.WhenAnyObservable(x => x.ViewModel.GoToResultsFromCategoriesItemCommand.CanExecute)
            };

            // CombineLatest emits only after every stream has produced a value. It then yields
            // true only if all six are true, so one false CanExecute gives false.
            var viewCanUse = commandCanExecutes.CombineLatest(changed => changed.All(canExecute => canExecute));

            // StartWith(true) shows the sections before the first combined value arrives.
            // DistinctUntilChanged skips repeated toggles, and errors go to the exception handler.
            viewCanUse
                .StartWith(true)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canExecute => this.SectionsView.ToggleVisibility(canExecute, inactiveOpacity), exceptionHandler.Handle)
                .DisposeWith(this.ViewBindings);
        }
    }
}
