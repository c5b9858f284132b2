/*
 * Shows validation messages for the add-address form. The constructor hands the pop-up service to
 * the base page, builds the XAML controls, then links each address field's validation result on
 * the view model to the text of its matching label, and registers every link in the ViewBindings
 * group.
 */
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using StoreApp.Forms.ViewModels.ResultPages;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.ResultPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class AddNewAddressResultPage
        : AddNewAddressResultPageBase
    {
        public AddNewAddressResultPage(IPopUpService popUpService) : base(popUpService)
        {

            // Must run before the bindings below, because they read labels such as
            // SelectedGovernorateValidationLabel, which are created here from the XAML.
            InitializeComponent();
            // Each BindValidation call returns a subscription; adding it to ViewBindings ties its
            // lifetime to that group, so it stops when the group is disposed.
            this.BindValidation(ViewModel, vm => vm.SelectedGovernorate, v => v.SelectedGovernorateValidationLabel.Text)
                .DisposeWith(ViewBindings);

            this.BindValidation(ViewModel, vm => vm.SelectedCity, v => v.SelectedCityValidationLabel.Text)
                .DisposeWith(ViewBindings);

            this.BindValidation(ViewModel, vm => vm.SelectedRegion, v => v.SelectedRegionValidationLabel.Text)
                .DisposeWith(ViewBindings);


            this.BindValidation(ViewModel, vm => vm.HomeNumber, v => v.HomeNumberValidationLabel.Text)
                .DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.FloorNumber, v => v.FloorNumberValidationLabel.Text)
                .DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.ApartmentNumber, v => v.ApartmentNumberValidationLabel.Text)
                .DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.Street, v => v.StreetValidationLabel.Text)
                .DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.SpecialMark, v => v.SpecialMarkValidationLabel.Text)
                .DisposeWith(ViewBindings);

            this.BindValidation(ViewModel, vm => vm.SelectedState, v => v.SelectedStateValidationLabel.Text)
                .DisposeWith(ViewBindings);

            this.BindValidation(ViewModel, vm => vm.SelectedArea, v => v.SelectedAreaValidationLabel.Text)
                .DisposeWith(ViewBindings);


            // Location is bound like the other fields; a new field needs its own label and binding
            // added here.
            this.BindValidation(ViewModel, vm => vm.SelectedLocation, v => v.SelectedLocationValidationLabel.Text)
                .DisposeWith(ViewBindings);

        }
    }
}
