/*
 * A contact-us pop-up that loads the store's contact details and turns them into four actions:
 * phone call, WhatsApp chat, email and a WhatsApp complaints chat. Initialize fetches the details
 * asynchronously and SetContactUsInfo writes them into the reactive properties. Those properties
 * feed two things: the derived WhatsApp link properties, and the canExecute streams that enable
 * each command only while its data is present. Each Execute method tries a platform API or
 * preferred link first, then falls back to a launcher URI, logging failures instead of rethrowing
 * them. Every subscription and command is tied to the base class's Disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Prism.Navigation;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.Utilities;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using StoreApp.Forms.Extensions;
using Xamarin.Essentials;
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Services.Abstractions.Interfaces;

namespace StoreApp.Forms.ViewModels.PopUps
{
    /// <summary>
    /// Implements IResultPageViewModel&lt;bool?&gt;, so the pop-up service can attach a dismiss
    /// token carrying a nullable bool result.
    /// </summary>
    public sealed class ContactUsPopUpViewModel : ReactivePageViewModel, IResultPageViewModel<bool?>
    {
        #region Private Members

        /// <summary>
        /// Supplies the application Name that goes into the email subject and body.
        /// </summary>
        private readonly IApplicationManager _applicationManager;
        /// <summary>
        /// Used twice: to attach the dismiss token during Initialize, and to let the user choose
        /// one of several phone numbers.
        /// </summary>
        private readonly IPopUpService _popUpService;
        /// <summary>
        /// Source of the ContactUsInfo loaded in Initialize.
        /// </summary>
        private readonly IMobileConfigurationService _mobileConfigurationService;

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds numbers in local form, with a "0" prefix instead of "+20", as produced by
        /// SetContactUsInfo. Null or empty disables CallUsCommand.
        /// </summary>
        [Reactive]
        public string[] PhoneNumbers { get; set; }

        /// <summary>
        /// Kept as received from the service. Only the derived link properties convert it to
        /// international form.
        /// </summary>
        [Reactive]
        public string WhatsAppPhoneNumber { get; set; }

        [Reactive]
        public string Email { get; set; }

        [Reactive]
        public string ComplaintsNumber { get; set; }

        /// <summary>
        /// Set from outside; Initialize passes this view model and the navigation parameters to the
        /// pop-up service's SetDismissToken.
        /// </summary>
        public IDismissToken<bool?> DismissToken { get; set; }

        #endregion Public Properties

        #region Observable Properties

        [ObservableAsProperty]
        public string WhatsAppCustomSchemeLink { get; }

        /// <summary>
        /// Same number as the custom-scheme link but as an https wa.me address, used as the
        /// fallback in OpenWhatsApp.
        /// </summary>
        [ObservableAsProperty]
        public string WhatsAppHttpLink { get; }

        /// <summary>
        /// Built from ComplaintsNumber in the same way as WhatsAppCustomSchemeLink, and used by
        /// SuggestToUsCommand.
        /// </summary>
        [ObservableAsProperty]
        public string ComplaintsWhatsAppCustomSchemeLink { get; }

        [ObservableAsProperty]
        public string ComplaintsWhatsAppHttpLink { get; }
        #endregion Observable Properties

        #region Public Commands

        public ReactiveCommand<Unit, Unit> CallUsCommand { get; }

        public ReactiveCommand<Unit, Unit> WhatsAppUsCommand { get; }

        public ReactiveCommand<Unit, Unit> MailUsCommand { get; }

        public ReactiveCommand<Unit, Unit> SuggestToUsCommand { get; }

        #endregion

        #region Constructors

        public ContactUsPopUpViewModel(
            IExceptionHandler exceptionHandler,
            ICultureManager cultureManager,
            INavigationService navigationService,
            IApplicationManager applicationManager,
            IPopUpService popUpService,
            IMobileConfigurationService mobileConfigurationService)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            _applicationManager = applicationManager;
            _popUpService = popUpService;
            _mobileConfigurationService = mobileConfigurationService;

            // WhenAnyValue emits the current value immediately and then each change. As a result,
            // the derived links and canExecute states exist before any contact info arrives.
            IObservable<string[]> phoneNumbersChanged = this.WhenAnyValue(vm => vm.PhoneNumbers);
            IObservable<string> whatsAppPhoneNumberChanged = this.WhenAnyValue(vm => vm.WhatsAppPhoneNumber);
            IObservable<string> emailChanged = this.WhenAnyValue(vm => vm.Email);
            IObservable<string> complaintsNumberChanged = this.WhenAnyValue(vm => vm.ComplaintsNumber);

            whatsAppPhoneNumberChanged
                .Select(whatsAppPhoneNumber =>
                {
                    // A null or blank number still yields a link ending in "+20". The matching
                    // command stays disabled in that case, so such a link is never opened.
                    return "whatsapp://send?phone=" + InternationalizePhoneNumber(whatsAppPhoneNumber, removeCountryCallingCode: false);
                })
                .ToPropertyEx(this, vm => vm.WhatsAppCustomSchemeLink)
                .DisposeWith(this.Disposal);
            whatsAppPhoneNumberChanged
                .Select(whatsAppPhoneNumber =>
                {
                    return "https://wa.me/" + InternationalizePhoneNumber(whatsAppPhoneNumber, removeCountryCallingCode: false);
                })
                .ToPropertyEx(this, vm => vm.WhatsAppHttpLink)
                .DisposeWith(this.Disposal);
            complaintsNumberChanged
                .Select(complaintsNumber =>
                {
                    return "whatsapp://send?phone=" + InternationalizePhoneNumber(complaintsNumber, removeCountryCallingCode: false);
                })
                .ToPropertyEx(this, vm => vm.ComplaintsWhatsAppCustomSchemeLink)
                .DisposeWith(this.Disposal);
            complaintsNumberChanged
                .Select(complaintsNumber =>
                {
                    return "https://wa.me/" + InternationalizePhoneNumber(complaintsNumber, removeCountryCallingCode: false);
                })
                .ToPropertyEx(this, vm => vm.ComplaintsWhatsAppHttpLink)
                .DisposeWith(this.Disposal);

            // CallUs can run only when NoCommandsIsExecuting allows it and at least one phone
            // number exists. That second condition is what lets ExecuteCallUsCommand read
            // PhoneNumbers.Length without a null check.
            IObservable<bool> callUsCommandCombinedObservable = NoCommandsIsExecuting
                .CombineLatest(
                    phoneNumbersChanged
                        .Select(phoneNumbers => phoneNumbers != null && phoneNumbers.Length > 0))
                .Select(ReactiveHelpers.CanExecuteCombiner);
            CallUsCommand = ReactiveCommand
                .CreateFromTask(
                    ExecuteCallUsCommand,
                    canExecute: callUsCommandCombinedObservable)
                .DisposeWith(this.Disposal);
            // Command failures are routed into the base Exceptions handler, so a throwing command
            // reports its error without tearing down the command.
            CallUsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(this.Disposal);

            // Enabled only for a non-blank WhatsApp number, which guarantees the links passed to
            // new Uri in ExecuteWhatsAppUsCommand carry a number.
            IObservable<bool> whatsAppUsCommandCombinedObservable = NoCommandsIsExecuting
                .CombineLatest(
                    whatsAppPhoneNumberChanged
                        .Select(whatsAppPhoneNumber => !string.IsNullOrWhiteSpace(whatsAppPhoneNumber)))
                .Select(ReactiveHelpers.CanExecuteCombiner);
            WhatsAppUsCommand = ReactiveCommand
                .CreateFromTask(
                    ExecuteWhatsAppUsCommand,
                    canExecute: whatsAppUsCommandCombinedObservable)
                .DisposeWith(this.Disposal);
            WhatsAppUsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(this.Disposal);

            // Enabled only for a non-blank email address, the recipient used by
            // ExecuteMailUsCommand.
            IObservable<bool> mailUsCommandCombinedObservable = NoCommandsIsExecuting
                .CombineLatest(
                    emailChanged
                        .Select(email => !string.IsNullOrWhiteSpace(email)))
                .Select(ReactiveHelpers.CanExecuteCombiner);
            MailUsCommand = ReactiveCommand
                .CreateFromTask(
                    ExecuteMailUsCommand,
                    canExecute: mailUsCommandCombinedObservable)
                .DisposeWith(this.Disposal);
            MailUsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(this.Disposal);

            // The complaints action depends on ComplaintsNumber alone, independent of the regular
            // WhatsApp number.
            IObservable<bool> suggestToUsCommandCombinedObservable = NoCommandsIsExecuting
                .CombineLatest(
                    complaintsNumberChanged
                        .Select(complaintsNumber => !string.IsNullOrWhiteSpace(complaintsNumber)))
                .Select(ReactiveHelpers.CanExecuteCombiner);
            SuggestToUsCommand = ReactiveCommand
                .CreateFromTask(
                    ExecuteSuggestToUsCommand,
                    canExecute: suggestToUsCommandCombinedObservable)
                .DisposeWith(this.Disposal);
            SuggestToUsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(this.Disposal);

            // The four commands are registered together with the base class;
            // NoCommandsIsExecuting, which every canExecute above combines with, comes from that
            // same base class.
            RegisterNonParallelCommands(
                CallUsCommand,
                WhatsAppUsCommand,
                MailUsCommand,
                SuggestToUsCommand);
        }

        #endregion Constructors

        #region Navigation

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // The dismiss token is attached before loading starts, so the pop-up has its token
            // even if fetching contact info fails.
            _popUpService.SetDismissToken(this, parameters);

            // Fetches contact info off the UI flow. Results are switched to the main scheduler
            // because SetContactUsInfo updates bound properties. Errors go to the exception
            // handler and leave all properties at their defaults, so the commands stay disabled.
            Observable.FromAsync(_mobileConfigurationService.GetContactUsInfo)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(SetContactUsInfo, ExceptionHandler.Handle)
                .DisposeWith(this.Disposal);
        }

        #endregion Navigation

        #region Private Methods

        /// <summary>
        /// Normalizes an Egyptian-style number to one prefix. With removeCountryCallingCode false,
        /// "01012345678" becomes "+201012345678". With true, "+201012345678" becomes "01012345678".
        /// A number starting with neither prefix gets the chosen prefix prepended, so "1012345678"
        /// becomes "+201012345678".
        /// </summary>
        private static string InternationalizePhoneNumber(string phoneNumber, bool removeCountryCallingCode)
        {
            const string countryCallingCode = "+20";
            const string localPrefix = "0";

            string prefix = removeCountryCallingCode ? localPrefix : countryCallingCode;

            // A blank input gets only the prefix added, so null becomes "+20" or "0".
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return prefix + phoneNumber;
            }

            // The "0" check runs before the "+20" check. Only one leading prefix is ever stripped.
            if (phoneNumber.StartsWith(localPrefix, StringComparison.Ordinal))
            {
                return prefix + phoneNumber.Substring(localPrefix.Length);
            }

            if (phoneNumber.StartsWith(countryCallingCode, StringComparison.Ordinal))
            {
                return prefix + phoneNumber.Substring(countryCallingCode.Length);
            }

            return prefix + phoneNumber;
        }

        /// <summary>
        /// Maps the service model onto the bound properties. The properties changing is what
        /// re-evaluates the links and the commands' canExecute.
        /// </summary>
        private void SetContactUsInfo(ContactUsInfo contactUsInfo)
        {
            // With no info, every field is cleared, which disables all four commands through their
            // canExecute streams.
            if (contactUsInfo == null)
            {
                PhoneNumbers = null;
                WhatsAppPhoneNumber = null;
                Email = null;
                ComplaintsNumber = null;
                return;
            }

            // Splits on commas without trimming or dropping empties: "0100,+20111" gives "0100"
            // and "0111", while an empty entry becomes "0". A null Phone leaves PhoneNumbers null
            // and CallUs disabled.
            PhoneNumbers = contactUsInfo.Phone?
                .Split(",", StringSplitOptions.None)
                .Select(ph => InternationalizePhoneNumber(ph, removeCountryCallingCode: true))
                .ToArray();
            WhatsAppPhoneNumber = contactUsInfo.WhatsApp;
            Email = contactUsInfo.Mail;
            ComplaintsNumber = contactUsInfo.Complaint;
        }

        /// <summary>
        /// Tries the WhatsApp app scheme first and the https link second. Each stage first calls
        /// TryOpenAsync, then forces OpenAsync if that reports false, swallowing any exception. The
        /// https stage runs only if neither attempt on the scheme link opened anything.
        /// </summary>
        private async Task OpenWhatsApp(Uri whatsAppCustomSchemeLink, Uri whatsAppHttpLink)
        {
            bool isOpeningSchemeWhatsAppLinkSuccess = false;
            // A true result means the launcher already opened the link, so the method returns
            // without touching the https link.
            if (await Launcher.TryOpenAsync(whatsAppCustomSchemeLink).ConfigureAwait(true))
            {
                this.Log().Debug("Can open scheme WhatsApp Link : " + whatsAppCustomSchemeLink);
                return;
            }
            else
            {
                this.Log().Debug("Can't open scheme WhatsApp Link : " + whatsAppCustomSchemeLink);

                try
                {
                    this.Log().Debug("Try opening scheme WhatsApp Link anyway : " + whatsAppCustomSchemeLink);
                    await Launcher.OpenAsync(whatsAppCustomSchemeLink).ConfigureAwait(true);
                    // Reached only if OpenAsync did not throw. This flag is what skips the https
                    // fallback below.
                    isOpeningSchemeWhatsAppLinkSuccess = true;
                }
                catch (FeatureNotSupportedException)
                {
                    this.Log().Debug("Can't open scheme WhatsApp Link : " + whatsAppCustomSchemeLink);
                }
                catch (FeatureNotEnabledException)
                {
                    this.Log().Debug("Can't open scheme WhatsApp Link : " + whatsAppCustomSchemeLink);
                }
                catch (Exception)
                {
                    this.Log().Debug("Can't open scheme WhatsApp Link : " + whatsAppCustomSchemeLink);
                }
            }

            // The empty branch ends the method after a forced scheme open succeeded.
            if (isOpeningSchemeWhatsAppLinkSuccess == true)
            {
                // Opening HTTP link is not needed as successful WhatsApp link with custom scheme is opened
            }
            else if (await Launcher.TryOpenAsync(whatsAppHttpLink).ConfigureAwait(true))
            {
                this.Log().Debug("Can open http WhatsApp Link : " + whatsAppHttpLink);
                return;
            }
            else
            {
                this.Log().Debug("Can't open http WhatsApp Link : " + whatsAppHttpLink);

                try
                {
                    this.Log().Debug("Try opening http WhatsApp Link anyway : " + whatsAppHttpLink);
                    // Final attempt. A failure here is only logged, so the command completes
                    // without an error being surfaced.
                    await Launcher.OpenAsync(whatsAppHttpLink).ConfigureAwait(true);
                }
                catch (FeatureNotSupportedException)
                {
                    this.Log().Debug("Can't open http WhatsApp Link : " + whatsAppHttpLink);
                }
                catch (FeatureNotEnabledException)
                {
                    this.Log().Debug("Can't open http WhatsApp Link : " + whatsAppHttpLink);
                }
                catch (Exception)
                {
                    this.Log().Debug("Can't open http WhatsApp Link : " + whatsAppHttpLink);
                }
            }
        }

        /// <summary>
        /// Picks a number, then tries PhoneDialer and falls back to a tel: URI through the
        /// launcher. PhoneNumbers is non-null and non-empty here because of the command's
        /// canExecute condition.
        /// </summary>
        private async Task ExecuteCallUsCommand()
        {
            string? finalPhoneNumber = null;

            // A single number is dialed directly. With two or more numbers, the user chooses one
            // from the pop-up list.
            if (PhoneNumbers.Length == 1)
            {
                finalPhoneNumber = PhoneNumbers[0];
            }
            else
            {
                (bool hasResult, string? position) = await _popUpService.PromptSelectSingle(PhoneNumbers).ConfigureAwait(true);

                if (hasResult == true)
                {
                    finalPhoneNumber = position;
                }
            }

            // Covers a cancelled selection and a blank chosen entry; nothing is dialed in either
            // case.
            if (string.IsNullOrWhiteSpace(finalPhoneNumber) == true)
            {
                return;
            }

            bool isOpeningDialerSuccess = false;
            try
            {
                // The normal dialer is tried first. Any exception falls through to the launcher
                // route below.
                PhoneDialer.Open(finalPhoneNumber);
                isOpeningDialerSuccess = true;

                this.Log().Debug("Can open phone dialer with normal dialer");
                return;
            }
            catch (FeatureNotSupportedException)
            {
                this.Log().Debug("Can't open phone dialer with normal dialer");
            }
            catch (FeatureNotEnabledException)
            {
                this.Log().Debug("Can't open phone dialer with normal dialer");
            }
            catch (Exception)
            {
                this.Log().Debug("Can't open phone dialer with normal dialer");
            }

            if (isOpeningDialerSuccess == true)
            {
                return;
            }

            // The tel: URI is built from the local-form number, for example "tel:0100".
            string telProtocol = "tel:" + finalPhoneNumber;
            if (await Launcher.TryOpenAsync(telProtocol).ConfigureAwait(true))
            {
                this.Log().Debug("Can open phone dialer with launcher");
                return;
            }
            else
            {
                this.Log().Debug("Can't open phone dialer with launcher");

                try
                {
                    this.Log().Debug("Try opening phone dialer with launcher anyway");
                    await Launcher.OpenAsync(telProtocol).ConfigureAwait(true);
                }
                catch (FeatureNotSupportedException)
                {
                    this.Log().Debug("Can't open phone dialer with launcher");
                }
                catch (FeatureNotEnabledException)
                {
                    this.Log().Debug("Can't open phone dialer with launcher");
                }
                catch (Exception)
                {
                    this.Log().Debug("Can't open phone dialer with launcher");
                }
            }
        }

        /// <summary>
        /// The link properties are non-null while this command can run, so the Uri constructors
        /// receive built links.
        /// </summary>
        private async Task ExecuteWhatsAppUsCommand()
        {
            await OpenWhatsApp(
                new Uri(WhatsAppCustomSchemeLink),
                new Uri(WhatsAppHttpLink)).ConfigureAwait(true);
        }

        /// <summary>
        /// Composes a plain-text email through the Essentials Email API. The subject is the app
        /// name in brackets and the body is resource _203 formatted with that name. If composing
        /// throws, the same message is retried as a mailto: URI through the launcher.
        /// </summary>
        private async Task ExecuteMailUsCommand()
        {
            bool isOpeningEmailClientSuccess = false;

            try
            {
                // Fully qualified because the Email property of this class hides the Essentials
                // Email type.
                await Xamarin.Essentials.Email.ComposeAsync(new EmailMessage()
                {
                    To = new List<string>(1) { Email },
                    BodyFormat = EmailBodyFormat.PlainText,
                    Subject = "[" + _applicationManager.Name + "]",
                    Body = string.Format(AppResources._203, _applicationManager.Name)
                }).ConfigureAwait(true);
                isOpeningEmailClientSuccess = true;

                this.Log().Debug("Can open email app");
            }
            catch (FeatureNotSupportedException)
            {
                this.Log().Debug("Can't open email app");
            }
            catch (FeatureNotEnabledException)
            {
                this.Log().Debug("Can't open email app");
            }
            catch (Exception)
            {
                this.Log().Debug("Can't open email app");
            }

            if (isOpeningEmailClientSuccess == true)
            {
                return;
            }

            // Subject and body are URI-escaped so spaces and brackets survive in the query string;
            // the address itself is inserted as is.
            string emailProtocol = "mailto:" + Email + "?subject=" + Uri.EscapeDataString("[" + _applicationManager.Name + "]") + "&body=" + Uri.EscapeDataString(string.Format(AppResources._203, _applicationManager.Name));
            if (await Launcher.TryOpenAsync(emailProtocol).ConfigureAwait(true))
            {
                this.Log().Debug("Can open email app with launcher");
                return;
            }
            else
            {
                this.Log().Debug("Can't open email app with launcher");

                try
                {
                    this.Log().Debug("Try opening email app with launcher anyway");
                    // Last fallback. Failure is only logged, so the command completes without an
                    // error.
                    await Launcher.OpenAsync(emailProtocol).ConfigureAwait(true);
                }
                catch (FeatureNotSupportedException)
                {
                    this.Log().Debug("Can't open email app with launcher");
                }
                catch (FeatureNotEnabledException)
                {
                    this.Log().Debug("Can't open email app with launcher");
                }
                catch (Exception)
                {
                    this.Log().Debug("Can't open email app with launcher");
                }
            }
        }

        /// <summary>
        /// Same flow as ExecuteWhatsAppUsCommand but using the complaints number's links.
        /// </summary>
        private async Task ExecuteSuggestToUsCommand()
        {
            await OpenWhatsApp(
                new Uri(ComplaintsWhatsAppCustomSchemeLink),
                new Uri(ComplaintsWhatsAppHttpLink)).ConfigureAwait(true);
        }

        #endregion
    }
}
