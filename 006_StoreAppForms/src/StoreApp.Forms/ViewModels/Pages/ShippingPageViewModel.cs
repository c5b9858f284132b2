/*
 * Backs a shipping step of checkout: it keeps the account's addresses in a keyed cache, validates
 * the chosen address and an optional new phone number, and writes both into the active order
 * before navigating to the delivery date page. Addresses flow from the addresses manager through
 * LoadAddressesCommand into the cache, then onto the main thread into the bound Addresses
 * collection, from which HasAddresses is derived. A reload runs at construction for normal users
 * and again whenever the manager raises AddressesChanged. The two validation rules are combined to
 * enable ContinueCommand, and the parsed phone number is reused when the order is filled in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.States;
using Prism.Navigation;
using Prism.Services;
using Core.Utilities.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Models;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.Extensions;
using DynamicData;
using DynamicData.Binding;
using EnumsNET;
using System.Reactive.Disposables;
using Core.Utilities;

namespace StoreApp.Forms.ViewModels.Pages
{
	public sealed partial class ShippingPageViewModel : ReactivePageViewModel, IValidatableViewModel
	{
		#region Constant And Readonly Fields

		/// <summary>
		/// Keys the address cache by Id, so two addresses with the same Id occupy one cache slot.
		/// </summary>
		private static readonly Func<Address, int> _addressKeySelector = a => a.Id;
		/// <summary>
		/// Used by EditDiff: an incoming address with an Id already cached counts as unchanged, so
		/// its other fields are not refreshed in the cache.
		/// </summary>
		private static readonly Func<Address, Address, bool> _addressEqualityComparer = (first, second) => first.Id == second.Id;

		private readonly IPageDialogService _pageDialogService;
		private readonly IPopUpService _popUpService;
		private readonly IUserSettingsManager _userSettingsManager;
		private readonly IAddressesManager _addressesManager;

		/// <summary>
		/// Single source of truth for addresses; Addresses is only a main-thread projection of it
		/// and is never edited directly.
		/// </summary>
		private readonly SourceCache<Address, int> _addressesCache;
		private readonly ReadOnlyObservableCollection<Address> _addresses;
		private readonly ObservableAsPropertyHelper<bool> _hasAddressesOaph;
		private readonly ObservableAsPropertyHelper<string> _fullProfilePhoneNumberOaph;
		private readonly ObservableAsPropertyHelper<string> _potentialNewPhoneNumberOaph;
		private readonly ObservableAsPropertyHelper<string> _parsedNewPhoneNumberOaph;

		#endregion Constant And Readonly Fields

		#region Instance Fields

		/// <summary>
		/// Order handed on to the next page; its AddressId and PhoneNumber are overwritten by
		/// ExecuteContinueCommand just before navigation.
		/// </summary>
		private Order _activeOrder;

		#endregion Instance Fields

		#region Instance Properties And Indexers

		public ReadOnlyObservableCollection<Address> Addresses => _addresses;
		public UserType UserType { get; }
		/// <summary>
		/// Fixed at construction from UserType: true only for Normal, and it decides whether an
		/// address must be chosen before continuing.
		/// </summary>
		public bool IsAddressSelectionVisible { get; }
		public bool HasAddresses => _hasAddressesOaph.Value;
		public string FullProfilePhoneNumber => _fullProfilePhoneNumberOaph.Value;
		public string PotentialNewPhoneNumber => _potentialNewPhoneNumberOaph.Value;
		/// <summary>
		/// Null whenever the new number field does not parse or fails IsValidPhoneNumber, which
		/// lets ExecuteContinueCommand fall back to the order's current number.
		/// </summary>
		public string ParsedNewPhoneNumber => _parsedNewPhoneNumberOaph.Value;

		[Reactive] public string ProfilePhoneNumber { get; set; }
		[Reactive] public string CountryCallingCode { get; set; }
		[Reactive] public string NewPhoneNumber { get; set; }
		[Reactive] public Address SelectedAddress { get; set; }

		#endregion Instance Properties And Indexers

		#region Commands And Command Logic

		public ReactiveCommand<Unit, IEnumerable<Address>> LoadAddressesCommand { get; }
		public ReactiveCommand<Unit, Unit> GoToAddNewAddressCommand { get; }
		public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

		/// <summary>
		/// Continues off the captured context, so the result may arrive on a background thread; the
		/// subscribers that touch UI state therefore hop to RxApp.MainThreadScheduler.
		/// </summary>
		private async Task<IEnumerable<Address>> ExecuteLoadAddressesCommand()
		{
			return await _addressesManager.GetAllAddressesForMyAccount().ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Opens the add-address popup seeded with the current selection and saves the result only
		/// when the popup reports IsAdded with an Address item; the cache is not updated here and
		/// changes only through a reload.
		/// </summary>
		private async Task ExecuteAddNewAddressCommand()
		{
			(bool IsAdded, object AddedItem)? result = await _popUpService
				.ShowResultPopUpAsync<(bool IsAdded, object AddedItem)?>
				(
					"ResultPage_AddNewAddress",
					new NavigationParameters
					{
						{ "Address", SelectedAddress }
					}
				).ConfigureAwait(continueOnCapturedContext: true);
			if (result.HasValue && result.Value.IsAdded && result.Value.AddedItem is Address addedAddress)
			{
				// The save call returns a plain bool, so it is pushed to the thread pool to keep
				// the UI thread free, then resumes on the captured context for the alert.
				bool addingSucceeded = await Task.Run(() =>
				{
					return _addressesManager.AddNewAddressToMyAccount(addedAddress);
				}).ConfigureAwait(continueOnCapturedContext: true);
				// A failed save is reported as a connectivity problem and the popup's address is
				// discarded.
				if (!addingSucceeded)
				{
					await _pageDialogService.DisplayAlertAsync(
						title: AppResources.InternetFailureMessageTitle,
						message: AppResources.CouldNotSaveNewAddressTryAgainLaterMessageContent,
						cancelButton: AppResources.Okay,
						flowDirection: CultureManager.GetPrismFlowDirection()
					).ConfigureAwait(continueOnCapturedContext: true);
				}
			}
		}

		/// <summary>
		/// Continue is enabled only while both validation rules pass, so SelectedAddress is
		/// non-null here for normal users; commercial users have no selection and get AddressId 0.
		/// </summary>
		private async Task ExecuteContinueCommand()
		{
			_activeOrder.AddressId = SelectedAddress?.Id ?? 0;
			// A blank or invalid new number leaves the order's existing phone number untouched.
			_activeOrder.PhoneNumber = ParsedNewPhoneNumber ?? _activeOrder.PhoneNumber;
			await NavigationService.NavigateAsync(
				"Page_DeliveryDate",
				new NavigationParameters
				{
					{ "ActiveOrder", _activeOrder }
				}
			).ConfigureAwait(continueOnCapturedContext: true);
		}

		private void ApplyUserSettings(UserSettings userSettings)
		{
			ProfilePhoneNumber = userSettings.PhoneNumber;
		}

		#endregion Commands And Command Logic

		#region Constructors With Logic

		public ShippingPageViewModel(
			IExceptionHandler exceptionHandler,
			ICultureManager cultureManager,
			INavigationService navigationService,
			IPageDialogService pageDialogService,
			IPopUpService popUpService,
			IUserSettingsManager userSettingsManager,
			ICustomizationOptionsManager customizationOptionsManager,
			IAddressesManager addressesManager)
			: base(
				  exceptionHandler,
				  cultureManager,
				  navigationService)
		{
			// Created before the fields are checked because its key selector is static and the
			// constructor's later pipelines bind to it.
			_addressesCache = new SourceCache<Address, int>(_addressKeySelector);
			// Must exist before any this.ValidationRule call, since each rule registers itself
			// into this context.
			ValidationContext = new ValidationContext();

			#region Parameters Validation

			// Checked but not stored: it is read once below to choose UserType.
			if (customizationOptionsManager is null)
				throw new ArgumentNullException(nameof(customizationOptionsManager));

			#endregion Parameters Validation

			#region Instance Fields Initialization

			_pageDialogService = pageDialogService ?? throw new ArgumentNullException(nameof(pageDialogService));
			_popUpService = popUpService ?? throw new ArgumentNullException(nameof(popUpService));
			_userSettingsManager = userSettingsManager ?? throw new ArgumentNullException(nameof(userSettingsManager));
			_addressesManager = addressesManager ?? throw new ArgumentNullException(nameof(addressesManager));

			#endregion Instance Fields Initialization

			#region Observables Declaration

			IObservable<string> profilePhoneNumberChange = this.WhenAnyValue(vm => vm.ProfilePhoneNumber);
			IObservable<string> potentialNewPhoneNumberChange = this.WhenAnyValue(vm => vm.NewPhoneNumber);
			IObservable<string> countryCallingCodeChange = this.WhenAnyValue(vm => vm.CountryCallingCode);
			IObservable<Address?> selectedAddressChange = this.WhenAnyValue(vm => vm.SelectedAddress);
			// Set after the WhenAnyValue streams are declared but before anything subscribes, so
			// the phone pipelines start with this code instead of null.
			CountryCallingCode = "+20";
			// Commercial wins whenever its flag is allowed, even if Normal is allowed too;
			// otherwise the user is Normal.
			UserType = (customizationOptionsManager.AllowedUserTypes.HasFlag(UserType.Commercial))
				? UserType.Commercial
				: UserType.Normal;

			// Each AddressesChanged event from the manager triggers a full reload of the cache
			// below.
			IObservable<EventPattern<object?>> cacheTrigger = Observable.FromEventPattern(
				h => _addressesManager.AddressesChanged += h,
				h => _addressesManager.AddressesChanged -= h);
			#endregion Observables Declaration

			#region Validation Rules

			IsAddressSelectionVisible = UserType switch
			{
				UserType.Normal => true,
				UserType.Commercial => false,
				_ => false
			};
			// For normal users the rule starts invalid; SkipWhile drops the initial null selection
			// so that starting state stands until an address is picked, after which clearing the
			// selection turns it invalid again. Commercial users get a constant Valid.
			IObservable<IValidationState> addressValidationRule =
				IsAddressSelectionVisible
					? selectedAddressChange
						.SkipWhile(x => x is null)
						.Select((Address? selectedAddress) =>
						{
							return selectedAddress is not null
								? ValidationState.Valid
								: new ValidationState(
									isValid: false,
									text: string.Empty
								);
						}).StartWith(new ValidationState(
							isValid: false,
							text: string.Empty
						))
					: Observable.Return(ValidationState.Valid);
			this.ValidationRule(
					vm => vm.SelectedAddress,
					addressValidationRule
				).DisposeWith(Disposal);
			// Re-evaluated whenever either the typed number or the calling code changes, parsing
			// with the current culture's native digits.
			IObservable<IValidationState> potentialNewPhoneValidationRule =
				potentialNewPhoneNumberChange
					.CombineLatest(countryCallingCodeChange)
					.Select((changed) =>
					{
						string? potentialPhoneNumber =
							changed.First.GetParsedPhoneNumber(
								CultureManager.CurrentCulture.NumberFormat.NativeDigits,
								countryCallingCode: changed.Second
							);
						// A null parse result is accepted, so leaving the new number empty does
						// not block Continue.
						if (potentialPhoneNumber is null)
						{
							return ValidationState.Valid;
						}
						else if (!potentialPhoneNumber.IsValidPhoneNumber())
						{
							return new ValidationState(
								isValid: false,
								text: $"{AppResources.FillNewPhoneNumberFieldFullyMessageContent}"
							);
						}
						else
						{
							return ValidationState.Valid;
						}
					});
			this.ValidationRule(
					vm => vm.NewPhoneNumber,
					potentialNewPhoneValidationRule
				).DisposeWith(Disposal);
			#endregion Validation Rules

			LoadAddressesCommand = ReactiveCommand
				.CreateFromTask(ExecuteLoadAddressesCommand)
				.DisposeWith(Disposal);
			_ = LoadAddressesCommand.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);
			#region Subscriptions And OAPH Generators

			// Subscribed before the first Execute so the initial load's result reaches the cache;
			// a null result clears the cache via the empty array.
			_ = LoadAddressesCommand
				.Subscribe((IEnumerable<Address>? newAddresses) =>
				{
					_addressesCache.EditDiff(newAddresses ?? Array.Empty<Address>(), _addressEqualityComparer);
				}, ExceptionHandler.Handle).DisposeWith(Disposal);
			// Only normal users see address selection, so commercial users start without a load.
			if (UserType.HasAnyFlags(UserType.Normal))
			{
				// Load addresses silently
				LoadAddressesCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
			}
			_ = LoadAddressesCommand
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(async (IEnumerable<Address>? newAddresses) =>
				{
					// The alert appears only for a real, empty result; a null result clears the
					// list silently.
					if (newAddresses is not null && !newAddresses.Any())
					{
						await pageDialogService.DisplayAlertAsync(
							title: AppResources.AddressesEmptyMessageTitle,
							message: AppResources.ShippingAddressesEmpty,
							cancelButton: AppResources.Okay,
							flowDirection: CultureManager.GetPrismFlowDirection()
						).ConfigureAwait(continueOnCapturedContext: true);
					}
				}, ExceptionHandler.Handle).DisposeWith(Disposal);
			// Each event fires a fresh load whose result flows through the cache subscription
			// above.
			_ = cacheTrigger.Subscribe((a) =>
			{
				_ = LoadAddressesCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
			}, ExceptionHandler.Handle).DisposeWith(Disposal);
			// Cache changes are applied to Addresses on the main thread because the load result
			// can arrive on a background thread; DisposeMany disposes removed items that implement
			// IDisposable.
			_ = _addressesCache
				.Connect()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Bind(out _addresses)
				.DisposeMany()
				.Subscribe(_ => { }, ExceptionHandler.Handle)
				.DisposeWith(Disposal);
			// Derived from the bound collection rather than the cache, so HasAddresses always
			// agrees with what the UI shows.
			IObservable<bool> hasAddressesObservable =
				_addresses.ToObservableChangeSet().ToCollection()
					.Select((IReadOnlyCollection<Address> col) => col.Count > 0);
			_hasAddressesOaph =
				hasAddressesObservable
				.ToProperty(this, nameof(HasAddresses))
				.DisposeWith(Disposal);
			_ = _hasAddressesOaph.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);
			// Prefixes the calling code to the profile number, e.g. "+20" and "1001234567" give
			// "+201001234567"; no parsing or validation is applied.
			_fullProfilePhoneNumberOaph =
				profilePhoneNumberChange
					.CombineLatest(countryCallingCodeChange)
					.Select((changed) =>
					{
						string combinedNumbers = $"{changed.Second}{changed.First}";
						return combinedNumbers;
					})
					.ToProperty(this, nameof(FullProfilePhoneNumber))
					.DisposeWith(Disposal);
			_ = _fullProfilePhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);
			// Shared by PotentialNewPhoneNumber and ParsedNewPhoneNumber so both see the same
			// parse of the same input.
			IObservable<string?> potentialNewPhoneNumberObservable =
				potentialNewPhoneNumberChange
					.CombineLatest(countryCallingCodeChange)
					.Select((changed) =>
					{
						string? potentialPhoneNumber =
							changed.First.GetParsedPhoneNumber(
								CultureManager.CurrentCulture.NumberFormat.NativeDigits,
								countryCallingCode: changed.Second
							);
						return potentialPhoneNumber;
					});
			_potentialNewPhoneNumberOaph =
				potentialNewPhoneNumberObservable
					.ToProperty(this, nameof(PotentialNewPhoneNumber))
					.DisposeWith(Disposal);
			_ = _potentialNewPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);
			// Repeats the validity test used by potentialNewPhoneValidationRule, so this value is
			// non-null exactly when that rule has a parsed number that passed.
			_parsedNewPhoneNumberOaph =
				potentialNewPhoneNumberObservable
					.Select((potentialPhoneNumber) =>
					{
						if (potentialPhoneNumber is null || !(potentialPhoneNumber.IsValidPhoneNumber()))
						{
							// Invalid phone number
							return null;
						}
						else
						{
							return potentialPhoneNumber;
						}
					})
					.ToProperty(this, nameof(ParsedNewPhoneNumber))
					.DisposeWith(Disposal);
			_ = _parsedNewPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);
			GoToAddNewAddressCommand = ReactiveCommand
				.CreateFromTask(ExecuteAddNewAddressCommand, NoCommandsIsExecuting)
				.DisposeWith(Disposal);
			_ = GoToAddNewAddressCommand.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);
			// CombineLatest waits for both rules to emit; the address rule's StartWith and the
			// initial WhenAnyValue values make both emit at once.
			IObservable<List<IValidationState>> aggregateValidationStates =
				Observable
				.CombineLatest(new IObservable<IValidationState>[]
				{
					addressValidationRule,
					potentialNewPhoneValidationRule
				})
				.Select((IList<IValidationState> changed) =>
				{
					return changed
						.Where((x) => x is not null)
						.ToList();
				});
			// True only when every validation state is valid, then merged with
			// NoCommandsIsExecuting through ReactiveHelpers.CanExecuteCombiner.
			IObservable<bool> canAddressBeChosen =
				NoCommandsIsExecuting
				.CombineLatest(
					aggregateValidationStates.Select((changed) =>
					{
						return changed
							.All((validationObj) =>
							{
								return validationObj is null || validationObj.IsValid;
							});
					})
				)
				.Select(ReactiveHelpers.CanExecuteCombiner);
			ContinueCommand = ReactiveCommand
				.CreateFromTask(ExecuteContinueCommand, canAddressBeChosen)
				.DisposeWith(Disposal);
			_ = ContinueCommand.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);

			#endregion Subscriptions And OAPH Generators

			#region Commands And Interactions Registration

			// All three commands are registered together with the base view model, whose
			// NoCommandsIsExecuting also gates GoToAddNewAddressCommand and ContinueCommand.
			RegisterNonParallelCommands(
				LoadAddressesCommand,
				GoToAddNewAddressCommand,
				ContinueCommand
			);

			#endregion Commands And Interactions Registration

			#region Disposal Objects Declaration

			// Ties the cache's lifetime to the view model so it is disposed along with the
			// subscriptions built on it.
			Disposal.Add(_addressesCache);

			#endregion Disposal Objects Declaration
		}

		#endregion Constructors With Logic

		#region Protected, Interface, And Private Fields, Properties, Types, And Indexers

		/// <summary>
		/// Populated by the two ValidationRule calls in the constructor: one for SelectedAddress,
		/// one for NewPhoneNumber.
		/// </summary>
		public ValidationContext ValidationContext { get; }

		#endregion Protected, Interface, And Private Fields, Properties, Types, And Indexers
	}
}
