/*
 * Sets up validation on an address-entry page by tying each address field of the view model to a
 * label that shows its error text. For most fields the code registers a rule on that label, then a
 * handler. The handler maps an observable flag to either a required-field message or blank text
 * and writes the result into the label. Region, home, floor, apartment and area handlers are
 * registered only when the view model's matching flag passes an "is not false" check at setup
 * time. The labels and the busy indicator are named XAML elements created by InitializeComponent.
 */
using System;
using System.Reactive.Linq;
using PrinoTec.Shared.Models;
using ReactiveUI;
using ReactiveUI.Validation.Formatters;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.XamForms;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.ViewModels.ResultPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.ResultPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class AddNewAddressResultPage : AddNewAddressResultPageBase
    {
        /// <summary>
        /// The XAML is compiled (XamlCompilation above), so the named controls used in this file
        /// exist as fields once the constructor finishes.
        /// </summary>
        public AddNewAddressResultPage()
        {
            // Builds the compiled layout and assigns prBusy and every validation label that
            // SetupValidation and OnDisappearing later write to.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Hides the busy indicator when the page leaves the screen, so it is not still visible if
        /// the page appears again.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Runs before the base call, so the indicator is already hidden when the base page's
            // own disappearing handling runs.
            prBusy.IsVisible = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Overrides the base page's validation hook and receives the view model whose properties
        /// the rules read. It writes only to labels of this page, so the labels must already exist
        /// when it is called.
        /// </summary>
        protected override void SetupValidation(AddNewAddressResultPageViewModel viewModel)
        {
            //Governorate is empty
            viewModel.ValidationRule(a => a.SelectedGovernorate,
                                        a => a.HasError || a.IsBusy,
                                        SelectedGovernorateValidationLabel);

            // The handler receives the view model and turns IsGovernoratesVisible into label text.
            // For example, emitting true shows "Governorate is required." and emitting false
            // blanks the label. The governorate selector command is passed as the third argument.
            viewModel.ValidationRuleHandler<MinimalIdentifiableDto>(a => a.SelectedGovernorate.Name,
                                                        (a, __1) =>
                                                            a.IsGovernoratesVisible.Select(b => !b ? "" : "Governorate is required.")
                                                                .Subscribe(formatter =>
                                                                {
                                                                    // Writes each mapped value straight into the label,
                                                                    // so the text always reflects the latest emitted
                                                                    // flag.
                                                                    SelectedGovernorateValidationLabel.Text = formatter;
                                                                }),
                                                        a => a.GoToGovernoratesSelectorCommand);

            //City is empty
            viewModel.ValidationRule(a => a.SelectedCity,
                                        a => a.HasError || a.IsBusy,
                                        SelectedCityValidationLabel);

            // Follows the same pattern as the governorate handler. IsCitiesVisible emitting true
            // shows "City is required." and false blanks SelectedCityValidationLabel. The cities
            // selector command is passed as the third argument.
            viewModel.ValidationRuleHandler<MinimalIdentifiableDto>(a => a.SelectedCity.Name,
                                                        (a, __1) =>
                                                            a.IsCitiesVisible.Select(b => !b ? "" : "City is required.")
                                                                .Subscribe(formatter =>
                                                                {
                                                                    SelectedCityValidationLabel.Text = formatter;
                                                                }),
                                                        a => a.GoToCitiesSelectorCommand);

            //Region is empty
            viewModel.ValidationRule(a => a.SelectedLocation,
                                        a => a.HasError || a.IsBusy,
                                        SelectedLocationValidationLabel);

            // The region handler is registered only if this check passes when setup runs. If it
            // fails, no subscription ever updates SelectedRegionValidationLabel, even if the flag
            // changes later.
            if (viewModel.IsRegionsVisible is not false)
                viewModel.ValidationRuleHandler<MinimalIdentifiableDto>(a => a.SelectedRegion.Name,
                                                            (a, __1) =>
                                                                a.IsRegionsVisible.Select(b => !b ? "" : "Region is required.")
                                                                    .Subscribe(formatter =>
                                                                    {
                                                                        SelectedRegionValidationLabel.Text = formatter;
                                                                    }),
                                                            a => a.GoToRegionsSelectorCommand);

            // The home number rule is skipped when IsHomeNumberVisible is false, so a hidden field
            // is not treated as an error.
            viewModel.ValidationRule(a => a.HomeNumber,
                                        a => a.IsHomeNumberVisible is false,
                                        SelectedLocationValidationLabel);

            // The third argument here is the HomeNumber property itself rather than a command,
            // unlike the selector-based handlers above.
            if (viewModel.IsHomeNumberVisible is not false)
                viewModel.ValidationRuleHandler<string>(a => a.HomeNumber,
                                                        (a, __1) =>
                                                            a.IsHomeNumberVisible.Select(b => !b ? "" : "Home number is required.")
                                                                .Subscribe(formatter =>
                                                                {
                                                                    HomeNumberValidationLabel.Text = formatter;
                                                                }),
                                                        a => a.HomeNumber);

            // The floor number rule follows the home number pattern and is skipped when
            // IsFloorNumberVisible is false.
            viewModel.ValidationRule(a => a.FloorNumber,
                                        a => a.IsFloorNumberVisible is false,
                                        SelectedLocationValidationLabel);

            // The floor number handler is registered only when the visibility check passes at
            // setup. Its message goes to FloorNumberValidationLabel.
            if (viewModel.IsFloorNumberVisible is not false)
                viewModel.ValidationRuleHandler<string>(a => a.FloorNumber,
                                                        (a, __1) =>
                                                            a.IsFloorNumberVisible.Select(b => !b ? "" : "Floor number is required.")
                                                                .Subscribe(formatter =>
                                                                {
                                                                    FloorNumberValidationLabel.Text = formatter;
                                                                }),
                                                        a => a.FloorNumber);

            // The apartment number rule is skipped when IsApartmentNumberVisible is false.
            viewModel.ValidationRule(a => a.ApartmentNumber,
                                        a => a.IsApartmentNumberVisible is false,
                                        SelectedLocationValidationLabel);

            // The apartment number handler is registered under the same setup-time condition and
            // writes to ApartmentNumberValidationLabel.
            if (viewModel.IsApartmentNumberVisible is not false)
                viewModel.ValidationRuleHandler<string>(a => a.ApartmentNumber,
                                                        (a, __1) =>
                                                            a.IsApartmentNumberVisible.Select(b => !b ? "" : "Apartment number is required.")
                                                                .Subscribe(formatter =>
                                                                {
                                                                    ApartmentNumberValidationLabel.Text = formatter;
                                                                }),
                                                        a => a.ApartmentNumber);

            //Street is required
            viewModel.ValidationRule(a => a.Street,
                                        a => a.HasError || a.IsBusy,
                                        StreetValidationLabel);

            // This overload takes separate message and sink lambdas instead of a subscribing one.
            // The message comes from IsBusy: true gives "Street is required." and false gives
            // blank text.
            viewModel.ValidationRuleHandler<string>(a => a.Street,
                                                    a => a.IsBusy.Select(b => !b ? "" : "Street is required."),
                                                    formatter => StreetValidationLabel.Text = formatter);

            // The special mark rule uses the same HasError-or-IsBusy condition as the street rule.
            viewModel.ValidationRule(a => a.SpecialMark,
                                        a => a.HasError || a.IsBusy,
                                        SpecialMarkValidationLabel);

            viewModel.ValidationRuleHandler<string>(a => a.SpecialMark,
                                                     a => a.IsBusy.Select(b => !b ? "" : "Special mark is required."),
                                                     formatter => SpecialMarkValidationLabel.Text = formatter);


            // The state rule is tied to SelectedStateValidationLabel and uses the same
            // HasError-or-IsBusy condition as the other selector fields.
            viewModel.ValidationRule(a => a.SelectedState,
                                        a => a.HasError || a.IsBusy,
                                        SelectedStateValidationLabel);

            // The state handler is registered unconditionally. IsStatesVisible drives its message,
            // and the states selector command is passed as the third argument.
            viewModel.ValidationRuleHandler<MinimalIdentifiableDto>(a => a.SelectedState.Name,
                                                                    (a, __1) =>
                                                                            a.IsStatesVisible.Select(b => !b ? "" : "State is required.")
                                                                                .Subscribe(formatter =>
                                                                                {
                                                                                    SelectedStateValidationLabel.Text = formatter;
                                                                                }),
                                                                    a => a.GoToStatesSelectorCommand);

            // Registers a rule on SelectedLocation with the same arguments as the earlier
            // SelectedLocation rule.
            viewModel.ValidationRule(a => a.SelectedLocation,
                                        a => a.HasError || a.IsBusy,
                                        SelectedLocationValidationLabel);

            // The area handler is registered only when IsAreasVisible passes the check at setup,
            // mirroring the region handler. Its text goes to SelectedAreaValidationLabel.
            if (viewModel.IsAreasVisible is not false)
                viewModel.ValidationRuleHandler<MinimalIdentifiableDto>(a => a.SelectedArea.Name,
                                                                        (a, __1) =>
                                                                            a.IsAreasVisible.Select(b => !b ? "" : "Area is required.")
                                                                                .Subscribe(formatter =>
                                                                                {
                                                                                    SelectedAreaValidationLabel.Text = formatter;
                                                                                }),
                                                                        a => a.GoToAreasSelectorCommand);
        }
    }
}
