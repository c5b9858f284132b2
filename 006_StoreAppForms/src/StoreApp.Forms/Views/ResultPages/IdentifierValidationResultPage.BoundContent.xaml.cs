/*
 * Builds the view for the identifier validation result page. One method loads the page's XAML and
 * fetches a named label from it. Another method builds, in code, a vertical stack of controls
 * whose properties are bound by name to the view model. A small base class fixes the view model
 * type and the result type, a nullable (bool?, string) tuple, for the reactive result page.
 */
namespace StoreApp.Forms.Views.ResultPages
{
    using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using StoreApp.Forms.ViewModels.ResultPages;
    using Xamarin.Forms.Xaml;

    using Core.FE.XAM.Prism.Pages.Reactive;
    using System.Reactive;
    using ReactiveUI;
    using ReactiveUI.Validation.Extensions;
    using Xamarin.Forms;

    public sealed partial class IdentifierValidationResultPage : IdentifierValidationResultPageBase
    {
        private void __InitComponentRuntime()
        {
            // Loading must happen before the name lookup below, because named elements only exist
            // in the page's name scope once the XAML is loaded.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::StoreApp.Forms.Views.ResultPages.IdentifierValidationResultPage));
            #pragma warning disable CS0618
            // This fills the field from the XAML name scope; the label built in CreateBoundContent
            // is a separate new instance.
            CodeValidationLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)this, "CodeValidationLabel");
            #pragma warning restore CS0618
        }

        private global::Xamarin.Forms.View CreateBoundContent()
        {
            var busyIndicator = new global::Xamarin.Forms.ActivityIndicator();
            // No source is given, so the path string resolves against whatever BindingContext the
            // control inherits at runtime.
            busyIndicator.SetBinding(global::Xamarin.Forms.ActivityIndicator.IsRunningProperty, nameof(IdentifierValidationResultPageViewModel.IsBusy));

            var identifierLabel = new global::Xamarin.Forms.Label();
            identifierLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, nameof(IdentifierValidationResultPageViewModel.IdentifierToValidate));

            var codeEntry = new global::Xamarin.Forms.Entry();
            // TwoWay makes user typing write back into Code; the other bindings here use the
            // property's default mode.
            codeEntry.SetBinding(global::Xamarin.Forms.Entry.TextProperty, nameof(IdentifierValidationResultPageViewModel.Code), global::Xamarin.Forms.BindingMode.TwoWay);

            var codeValidationLabel = new global::Xamarin.Forms.Label();
            codeValidationLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, nameof(IdentifierValidationResultPageViewModel.CodeValidationTime));

            var validateCodeButton = new global::Xamarin.Forms.Button();
            // A Button bound to a command takes its enabled state from the command's CanExecute.
            validateCodeButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, nameof(IdentifierValidationResultPageViewModel.ValidateCodeCommand));

            var changePhoneNumberButton = new global::Xamarin.Forms.Button();
            changePhoneNumberButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, nameof(IdentifierValidationResultPageViewModel.GoToChangePhoneNumberCommand));

            var resendCodeButton = new global::Xamarin.Forms.Button();
            resendCodeButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, nameof(IdentifierValidationResultPageViewModel.ResendCodeCommand));

            // Child order sets the top-to-bottom order of the controls on screen.
            return new global::Xamarin.Forms.StackLayout
            {
                Children =
                {
                    busyIndicator,
                    identifierLabel,
                    codeEntry,
                    codeValidationLabel,
                    validateCodeButton,
                    changePhoneNumberButton,
                    resendCodeButton
                }
            };
        }
    }
}
namespace StoreApp.Forms.Views.ResultPages
{
    using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
    using StoreApp.Forms.ViewModels.ResultPages;

    using Core.FE.XAM.Prism.Pages.Reactive;

    public class IdentifierValidationResultPageBase : ReactiveResultContentPage<IdentifierValidationResultPageViewModel, (bool? result, string sentData)?>
    {
        /// <summary>
        /// Protected, so only a derived page can build it; the pop-up service is passed through to
        /// the base unchanged.
        /// </summary>
        protected IdentifierValidationResultPageBase(IPopUpService popUpService) : base(popUpService) { }
    }
}
