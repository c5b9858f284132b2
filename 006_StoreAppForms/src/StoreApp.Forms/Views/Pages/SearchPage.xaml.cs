/*
 * Sets up the search page's view-side reactive behaviour: it focuses the search bar shortly after
 * its binding context changes, runs the view model's search command with a tapped recent search,
 * then clears that selection. Every subscription is disposed through ViewBindings, and
 * subscription errors go to the injected exception handler.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using StoreApp.Forms.ViewModels.Pages;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class SearchPage : ReactiveTabbedContentPage<SearchPageViewModel>
    {
        public SearchPage(IExceptionHandler exceptionHandler)
        {
            if (exceptionHandler == null) throw new ArgumentNullException(nameof(exceptionHandler));

            InitializeComponent();

            // Rx Delay moves the notification off the UI thread, so ObserveOn returns it to the
            // main thread before Focus is called.
            ItemsSearchBar.Events()
                .BindingContextChanged
                .Delay(TimeSpan.FromMilliseconds(700))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    ItemsSearchBar!.Focus();
                }, exceptionHandler.Handle).DisposeWith(ViewBindings);
            // An emptied selection yields an empty string rather than null, and the command still
            // receives it.
            RecentSearchesCollectionView.Events().SelectionChanged
                .Select(selectionChangedEventArgs => selectionChangedEventArgs.CurrentSelection.Cast<string>().FirstOrDefault() ?? string.Empty)
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(this, x => x.ViewModel!.PerformSearchCommand).DisposeWith(ViewBindings);
            // Clearing SelectedItem lets the same recent search be tapped again, because
            // SelectionChanged only fires when the selection changes.
            RecentSearchesCollectionView.Events().SelectionChanged
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { RecentSearchesCollectionView.SelectedItem = null; }, exceptionHandler.Handle).DisposeWith(ViewBindings);
        }
    }
}
