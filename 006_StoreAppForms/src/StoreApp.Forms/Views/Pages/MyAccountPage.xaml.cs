/*
 * Page bound to MyAccountPageViewModel that keeps one toolbar item's text in step with the view
 * model's IsLoggedIn value, passing subscription errors to the injected exception handler.
 */
using System;
using System.Reactive.Disposables;
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using ReactiveUI;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public sealed partial class MyAccountPage : ReactiveContentPage<MyAccountPageViewModel>, IFlyoutPageOptions
{
    public MyAccountPage(IExceptionHandler exceptionHandler)
    {
        if (exceptionHandler == null) throw new ArgumentNullException(nameof(exceptionHandler));

        InitializeComponent();

        // The subscription is disposed with ViewBindings, so it lasts only as long as the page's
        // bindings do.
        this.WhenAnyValue(v => v.ViewModel.IsLoggedIn)
            .Subscribe(isLoggedIn =>
            {
                LogInOrOutToolbarItem.Text = isLoggedIn ? AppResources._78 : AppResources._77;
            }, exceptionHandler.Handle)
            .DisposeWith(ViewBindings);
    }
    
    /// <summary>
    /// Returns false on every call.
    /// </summary>
    public bool IsPresentedAfterNavigation { get { return false; } }
}
