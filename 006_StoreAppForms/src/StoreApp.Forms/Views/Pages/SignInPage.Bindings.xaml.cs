using Core.FE.XAM.Prism.Pages.Reactive;
using ReactiveUI;
using StoreApp.Forms.ViewModels.Pages;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class SignInPage : ReactiveContentPage<SignInPageViewModel>
    {
        public SignInPage()
#pragma warning disable CS0618
            : base()
#pragma warning restore CS0618
        {
            InitializeComponent();

#if ANDROID
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
#endif
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .Subscribe(vm =>
                    {
                        this.BindCommand(vm, viewModel => viewModel.SkipLoginCommand, view => view.SkipLoginButton, skipParameter: 1UL)
                            .DisposeWith(disposables);
                        this.Bind(vm, viewModel => viewModel.PhoneNumberOrEmail, view => view.PhoneNumberOrEmailTextBox.Text)
                            .DisposeWith(disposables);
                        this.WhenAnyObservable(_ => vm.LoginCommand.ThrownExceptions)
                            .Subscribe(cmex => DebuggingOutput.Log(cmex))
                            .DisposeWith(disposables);
                        this.Bind(vm, viewModel => viewModel.Password, view => view.PasswordEntry.Text)
                            .DisposeWith(disposables);
                        this.BindCommand(vm, viewModel => viewModel.LoginCommand, view => view.LoginButton)
                            .DisposeWith(disposables);
                        this.WhenAnyValue(x => x.ViewModel)
                            .Subscribe(vm =>
                            {
                                this.OneWayBind(vm, viewModel => viewModel.IsForgetPasswordEnabled, view => view.ForgetPasswordButton.IsVisible)
                                    .DisposeWith(disposables);
                                this.BindCommand(vm, viewModel => viewModel.GoToPasswordResetCommand, view => view.ForgetPasswordButton)
                                    .DisposeWith(disposables);
                                this.BindCommand(vm, viewModel => viewModel.LoginUsingFacebookCommand, view => view.FacebookLoginButton, skipParameter: 1UL)
                                    .DisposeWith(disposables);
                                this.BindCommand(vm, viewModel => viewModel.LoginUsingGoogleCommand, view => view.GoogleLoginButton, skipParameter: 1UL)
                                    .DisposeWith(disposables);
                                this.BindCommand(vm, viewModel => viewModel.GoToSignUpCommand, view => view.SignUpButton, skipParameter: 1UL)
                                    .DisposeWith(disposables);
                                this.BindCommand(vm, viewModel => viewModel.GoToPrinoTecWebsiteCommand, view => view.PrinoTecHyperlinkButton)
                                    .DisposeWith(disposables);
                                this.BindCommand(vm, viewModel => viewModel.GoToPrinoTecWebsiteCommand, view => view.PrinoTecIconImage)
                                    .DisposeWith(disposables);
                            })
                            .DisposeWith(disposables);

                        this.OneWayBind(vm, viewModel => viewModel.IsBusy, view => view.MainActivityIndicatorView.IsRunning)
                            .DisposeWith(disposables);
                        this.WhenAnyValue(x => x.ViewModel.IsBusy, x => x.ViewModel.WaitText, (isBusy, waitText) => isBusy ? (waitText ?? Strings.Global.PleaseWait) : null)
                            .BindTo(this, view => view.MainActivityIndicatorView.LoadingText)
                            .DisposeWith(disposables);
                        this.OneWayBind(vm, viewModel => viewModel.IsBusy, view => view.MainContentDisabledIndicatorBoxView.IsVisible)
                            .DisposeWith(disposables);
                        this.OneWayBind(vm, viewModel => viewModel.IsBusy, view => view.SkipLoginButton.IsEnabled, isBusy => !isBusy)
                            .DisposeWith(disposables);
                        this.OneWayBind(vm, viewModel => viewModel.CanUseAppWithoutApprovedAccount, view => view.SkipLoginButton.IsVisible)
                            .DisposeWith(disposables);

                        this.BindCommand(vm, viewModel => viewModel.LoginCommand, view => view.PasswordEntry, eventArgsConverter: (evt) => vm.LoginCommand.CanExecute(null) ? new Unit() : default(Unit))
                            .DisposeWith(disposables);
                        this.WhenAnyValue(view => view.EmailOrPhoneNumberSuccessCheckIndicatorCircleView.IsVisible)
                            .CombineLatest(this.WhenAnyValue(view => view.EmailOrPhoneNumberWarningIndicatorCircleView.IsVisible))
                            .Where(t => t.First == true || t.Second == true)
                            .Subscribe(_ => this.RefreshValidationMessages())
                            .DisposeWith(disposables);

                        this.WhenAnyObservable(_ => vm.LoginCommand.ThrownExceptions)
                            .Subscribe(async (exception) =>
                            {
                                this.DebugOutput(exception);
                                await this.DisplayAlert(
                                    Strings.Global.ErrorMessageHeadline,
                                    Strings.SignInPage.SignInError.BuildTranslation(exception.Message),
                                    Strings.Global.CloseButtonText).ConfigureAwait(false);
                            })
                            .DisposeWith(disposables);
                    })
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.ViewModel).Null().Subscribe(_ =>
                {
                    TotalValidationsLabel.IsVisible = EmailOrPhoneNumberValidationLabel.IsVisible;
                    TotalValidationsLabel.Text = EmailOrPhoneNumberValidationLabel.Text;
                }).DisposeWith(disposables);
                this.WhenAnyValue(x => x.ViewModel).Null().Subscribe(_ =>
                {
                    TotalValidationsLabel.IsVisible = PasswordValidationLabel.IsVisible;
                    TotalValidationsLabel.Text = PasswordValidationLabel.Text;
                }).DisposeWith(disposables);
            });
        }
    }
}
