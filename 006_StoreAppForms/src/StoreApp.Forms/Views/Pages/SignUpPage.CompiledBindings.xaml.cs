/*
 * Loads the sign-up page's XAML layout, keeps references to its nine validation labels, and
 * supplies static accessors that read and write SignUpPageViewModel members. Each getter returns a
 * tuple whose second item is true only when the view model is not null (and, for the activity
 * name, its selected activity type too), so a default value can be told apart from a real one.
 * Setters write only to a non-null view model, and the Source methods return the object each
 * property is read from. Several numbered getter/source pairs read the same visibility flag and
 * return identical results.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class SignUpPage : ReactiveContentPage<SignUpPageViewModel>
    {
        #region backing field initialization
		/// <summary>
		/// Loads the XAML first and only then looks up the labels, because the names exist on the
		/// page only after loading; the label fields should not be used before this has run.
		/// </summary>
		void __InitComponentRuntime ()
		{
			// Builds the visual tree described by the SignUpPage XAML onto this instance; every
			// FindByName call below depends on it.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(SignUpPage));
			// Each lookup maps one x:Name in the XAML to a field of the same name; a name absent
			// from the XAML leaves that field null.
			FullNameValidationLabel = this.FindByName<Xamarin.Forms.Label> ("FullNameValidationLabel");
			FirstNameValidationLabel = this.FindByName<Xamarin.Forms.Label> ("FirstNameValidationLabel");
			LastNameValidationLabel = this.FindByName<Xamarin.Forms.Label> ("LastNameValidationLabel");
			CommercialNameValidationLabel = this.FindByName<Xamarin.Forms.Label> ("CommercialNameValidationLabel");
			ActivityTypeValidationLabel = this.FindByName<Xamarin.Forms.Label> ("ActivityTypeValidationLabel");
			EmailValidationLabel = this.FindByName<Xamarin.Forms.Label> ("EmailValidationLabel");
			PhoneNumberValidationLabel = this.FindByName<Xamarin.Forms.Label> ("PhoneNumberValidationLabel");
			PasswordValidationLabel = this.FindByName<Xamarin.Forms.Label> ("PasswordValidationLabel");
			ConfirmPasswordValidationLabel = this.FindByName<Xamarin.Forms.Label> ("ConfirmPasswordValidationLabel");
		}
        #endregion

		/// <summary>
		/// For a non-null view model this returns (IsBusy, true); for null it returns the default
		/// tuple (false, false), so a false second item means there is no view model rather than
		/// "not busy".
		/// </summary>
		static private (bool, bool) IsBusyGetter (SignUpPageViewModel arg) => arg != null ? (arg.IsBusy, true) : default;

		/// <summary>
		/// Returns the view model unchanged as the object IsBusy is read from; the Source methods
		/// that follow use the same pattern, except ActivityNameSource.
		/// </summary>
		static private object IsBusySource (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Getters 1, 2 and 3 for the full-name field all read IsFullNameVisible under the same
		/// null rule; the same threefold set repeats for first name, last name, commercial name and
		/// activity types, and email has four.
		/// </summary>
		static private (bool, bool) FullNameVisibleGetter1 (SignUpPageViewModel arg) => arg != null ? (arg.IsFullNameVisible, true) : default;

		static private object FullNameVisibleSource1 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) FullNameVisibleGetter2 (SignUpPageViewModel arg) => arg != null ? (arg.IsFullNameVisible, true) : default;

		static private object FullNameVisibleSource2 (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Returns (null, false) when there is no view model and (FullName, true) otherwise, even
		/// when FullName itself is null or empty.
		/// </summary>
		static private (string, bool) FullNameGetter (SignUpPageViewModel arg) => arg != null ? (arg.FullName, true) : default;

		/// <summary>
		/// Together with FullNameGetter this allows both reading and writing; with a null view
		/// model the value is dropped without an exception.
		/// </summary>
		static private void FullNameSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.FullName = value;
		}

		static private object FullNameSource (SignUpPageViewModel arg) => arg;

		static private (bool, bool) FullNameVisibleGetter3 (SignUpPageViewModel arg) => arg != null ? (arg.IsFullNameVisible, true) : default;

		static private object FullNameVisibleSource3 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) FirstNameVisibleGetter1 (SignUpPageViewModel arg) => arg != null ? (arg.IsFirstNameVisible, true) : default;

		static private object FirstNameVisibleSource1 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) FirstNameVisibleGetter2 (SignUpPageViewModel arg) => arg != null ? (arg.IsFirstNameVisible, true) : default;

		static private object FirstNameVisibleSource2 (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// First name follows the same getter, setter and source shape as full name.
		/// </summary>
		static private (string, bool) FirstNameGetter (SignUpPageViewModel arg) => arg != null ? (arg.FirstName, true) : default;

		static private void FirstNameSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.FirstName = value;
		}

		static private object FirstNameSource (SignUpPageViewModel arg) => arg;

		static private (bool, bool) FirstNameVisibleGetter3 (SignUpPageViewModel arg) => arg != null ? (arg.IsFirstNameVisible, true) : default;

		static private object FirstNameVisibleSource3 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) LastNameVisibleGetter1 (SignUpPageViewModel arg) => arg != null ? (arg.IsLastNameVisible, true) : default;

		static private object LastNameVisibleSource1 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) LastNameVisibleGetter2 (SignUpPageViewModel arg) => arg != null ? (arg.IsLastNameVisible, true) : default;

		static private object LastNameVisibleSource2 (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Last name follows the same getter, setter and source shape as full name.
		/// </summary>
		static private (string, bool) LastNameGetter (SignUpPageViewModel arg) => arg != null ? (arg.LastName, true) : default;

		static private void LastNameSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.LastName = value;
		}

		static private object LastNameSource (SignUpPageViewModel arg) => arg;

		static private (bool, bool) LastNameVisibleGetter3 (SignUpPageViewModel arg) => arg != null ? (arg.IsLastNameVisible, true) : default;

		static private object LastNameVisibleSource3 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) CommercialVisibleGetter1 (SignUpPageViewModel arg) => arg != null ? (arg.IsCommercialVisible, true) : default;

		static private object CommercialVisibleSource1 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) CommercialVisibleGetter2 (SignUpPageViewModel arg) => arg != null ? (arg.IsCommercialVisible, true) : default;

		static private object CommercialVisibleSource2 (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Commercial name follows the same getter, setter and source shape as full name.
		/// </summary>
		static private (string, bool) CommercialNameGetter (SignUpPageViewModel arg) => arg != null ? (arg.CommercialName, true) : default;

		static private void CommercialNameSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.CommercialName = value;
		}

		static private object CommercialNameSource (SignUpPageViewModel arg) => arg;

		static private (bool, bool) CommercialVisibleGetter3 (SignUpPageViewModel arg) => arg != null ? (arg.IsCommercialVisible, true) : default;

		static private object CommercialVisibleSource3 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) ActivityTypesVisibleGetter1 (SignUpPageViewModel arg) => arg != null ? (arg.IsActivityTypesVisible, true) : default;

		static private object ActivityTypesVisibleSource1 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) ActivityTypesVisibleGetter2 (SignUpPageViewModel arg) => arg != null ? (arg.IsActivityTypesVisible, true) : default;

		static private object ActivityTypesVisibleSource2 (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Exposes the command object itself, not a result of running it; with no view model the
		/// tuple is (null, false).
		/// </summary>
		static private (global::ReactiveUI.ReactiveCommand<global::System.Reactive.Unit, global::System.Reactive.Unit>, bool) GoToActivityTypesSelectorCommandGetter (SignUpPageViewModel arg) => arg != null ? (arg.GoToActivityTypesSelectorCommand, true) : default;

		static private object GoToActivityTypesSelectorCommandSource (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// The ?. check covers both a missing view model and a missing selection, giving (null,
		/// false); otherwise the selection is cast to ActivityType and its ActivityName returned
		/// with true, so a selection named "Retail" gives ("Retail", true).
		/// </summary>
		static private (string, bool) SelectedActivityNameGetter (SignUpPageViewModel arg) => arg?.SelectedActivityType != null ? (((global::PrinoTec.Shared.Models.OnlineStore.ActivityType)arg.SelectedActivityType).ActivityName, true) : default;

		/// <summary>
		/// Source for the first step of the SelectedActivityType.ActivityName path, returning the
		/// view model.
		/// </summary>
		static private object SelectedActivityTypeSource (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Source for the second step: the selected activity type, boxed as object, is the object
		/// ActivityName is read from; it reads arg directly, so it expects a non-null view model.
		/// </summary>
		static private object ActivityNameSource (SignUpPageViewModel arg) => ((object)(arg.SelectedActivityType));

		static private (bool, bool) ActivityTypesVisibleGetter3 (SignUpPageViewModel arg) => arg != null ? (arg.IsActivityTypesVisible, true) : default;

		static private object ActivityTypesVisibleSource3 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) EmailVisibleGetter1 (SignUpPageViewModel arg) => arg != null ? (arg.IsEmailVisible, true) : default;

		static private object EmailVisibleSource1 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) EmailVisibleGetter2 (SignUpPageViewModel arg) => arg != null ? (arg.IsEmailVisible, true) : default;

		static private object EmailVisibleSource2 (SignUpPageViewModel arg) => arg;

		static private (bool, bool) EmailVisibleGetter3 (SignUpPageViewModel arg) => arg != null ? (arg.IsEmailVisible, true) : default;

		static private object EmailVisibleSource3 (SignUpPageViewModel arg) => arg;

		static private (string, bool) EmailGetter (SignUpPageViewModel arg) => arg != null ? (arg.Email, true) : default;

		static private void EmailSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.Email = value;
		}

		static private object EmailSource (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Fourth email visibility pair, returning the same result as the three above.
		/// </summary>
		static private (bool, bool) EmailVisibleGetter4 (SignUpPageViewModel arg) => arg != null ? (arg.IsEmailVisible, true) : default;

		static private object EmailVisibleSource4 (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// ShowCountryCode is a bool that also has a setter, so it can be written back to the view
		/// model as well as read.
		/// </summary>
		static private (bool, bool) ShowCountryCodeGetter (SignUpPageViewModel arg) => arg != null ? (arg.ShowCountryCode, true) : default;

		static private void ShowCountryCodeSetter (SignUpPageViewModel arg, bool value) {if (arg != null) arg.ShowCountryCode = value;
		}

		static private object ShowCountryCodeSource (SignUpPageViewModel arg) => arg;

		static private (string, bool) CountryCallingCodeGetter (SignUpPageViewModel arg) => arg != null ? (arg.CountryCallingCode, true) : default;

		/// <summary>
		/// The calling code is held as a separate string from the phone number; nothing here joins
		/// the two.
		/// </summary>
		static private void CountryCallingCodeSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.CountryCallingCode = value;
		}

		static private object CountryCallingCodeSource (SignUpPageViewModel arg) => arg;

		static private (string, bool) PhoneNumberGetter (SignUpPageViewModel arg) => arg != null ? (arg.PhoneNumber, true) : default;

		/// <summary>
		/// Writes the phone number text as given, with no trimming or formatting.
		/// </summary>
		static private void PhoneNumberSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.PhoneNumber = value;
		}

		static private object PhoneNumberSource (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Password and ConfirmPassword are read and written as separate plain strings; nothing in
		/// this file compares them.
		/// </summary>
		static private (string, bool) PasswordGetter (SignUpPageViewModel arg) => arg != null ? (arg.Password, true) : default;

		static private void PasswordSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.Password = value;
		}

		static private object PasswordSource (SignUpPageViewModel arg) => arg;

		static private (string, bool) ConfirmPasswordGetter (SignUpPageViewModel arg) => arg != null ? (arg.ConfirmPassword, true) : default;

		static private void ConfirmPasswordSetter (SignUpPageViewModel arg, string value) {if (arg != null) arg.ConfirmPassword = value;
		}

		static private object ConfirmPasswordSource (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Returns the sign-up command with true, or (null, false) without a view model.
		/// </summary>
		static private (global::ReactiveUI.ReactiveCommand<global::System.Reactive.Unit, global::System.Reactive.Unit>, bool) SignUpCommandGetter (SignUpPageViewModel arg) => arg != null ? (arg.SignUpCommand, true) : default;

		static private object SignUpCommandSource (SignUpPageViewModel arg) => arg;

		/// <summary>
		/// Returns the command that leads to the login page, under the same null rule as the other
		/// command getters.
		/// </summary>
		static private (global::ReactiveUI.ReactiveCommand<global::System.Reactive.Unit, global::System.Reactive.Unit>, bool) GoToLoginCommandGetter (SignUpPageViewModel arg) => arg != null ? (arg.GoToLoginCommand, true) : default;

		/// <summary>
		/// Like the other Source methods, returns the view model as the object GoToLoginCommand is
		/// read from.
		/// </summary>
		static private object GoToLoginCommandSource (SignUpPageViewModel arg) => arg;
    }
}
