/*
 * Shows the view model's Code validation message in CodeValidationLabel, adding the binding to
 * ViewBindings so it is released when that collection is disposed.
 */
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using System.Reactive.Disposables;
using ReactiveUI.Validation.Extensions;
using StoreApp.Forms.ViewModels.ResultPages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.ResultPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public sealed partial class IdentifierValidationResultPage
    : IdentifierValidationResultPageBase
{
    public IdentifierValidationResultPage(IPopUpService popUpService) : base(popUpService)
    {
        // Must run first, because CodeValidationLabel exists only after the XAML loads.
        InitializeComponent();
        //Applying each Validation Rule to the View controls

        this.BindValidation(ViewModel, vm => vm.Code, v => v.CodeValidationLabel.Text)
            .DisposeWith(ViewBindings);
    }
}
