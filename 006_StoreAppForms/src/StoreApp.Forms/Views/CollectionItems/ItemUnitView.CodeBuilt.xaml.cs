/*
 * Lays out a unit's name, a validation message, a quantity editor and a balance caption in one
 * vertical stack built in code, and ties them to an ItemUnitViewModel. The controls are created
 * once in the constructor, but the bindings exist only while the view is activated. WhenActivated
 * sets them up and adds each to the activation's disposables, so they are removed when the view
 * deactivates and set up again on the next activation.
 */
using System.Reactive.Disposables;
using Core.FE.XAM.Prism.Pages.Reactive;
using DevExpress.XamarinForms.Editors;
using StoreApp.Forms.ViewModels.CollectionItems;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ItemUnitView : ReactiveContentView<ItemUnitViewModel>
    {
        private readonly Label NameLabel;
        private readonly Label NameErrorLabel;
        private readonly Label SelectedQuantityCaptionLabel;

        public ItemUnitView()
        {
            NameLabel = new Label();
            NameErrorLabel = new Label();
            SelectedQuantityNumericEdit = new NumericEdit();
            SelectedQuantityCaptionLabel = new Label();

            Content = new StackLayout
            {
                Children =
                {
                    NameLabel,
                    NameErrorLabel,
                    SelectedQuantityNumericEdit,
                    SelectedQuantityCaptionLabel
                }
            };

            this.WhenActivated(disposables =>
            {
                this.Bind(this.ViewModel,
                        vm => vm.Unit.Name,
                        c => c.NameLabel.Text)
                    .DisposeWith(disposables);

                // The name label is visible only while the unit is not enabled, because the lambda
                // negates Enabled before it reaches IsVisible.
                this.OneWayBind(this.ViewModel,
                        vm => vm.Enabled,
                        c => c.NameLabel.IsVisible,
                        enabled => !enabled)
                    .DisposeWith(disposables);

                // The error label appears exactly when IsValid is false, and its text is the view
                // model's ValidationText.
                this.OneWayBind(this.ViewModel,
                        vm => vm.IsValid,
                        c => c.NameErrorLabel.IsVisible,
                        isValid => !isValid)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel,
                        vm => vm.ValidationText,
                        c => c.NameErrorLabel.Text)
                    .DisposeWith(disposables);

                // This binding is two-way. The editor holds decimal? and the view model holds
                // double?, so the first lambda converts toward the editor and the second converts
                // edits back. A decimal such as 0.1 comes back as the nearest double.
                this.Bind(this.ViewModel,
                        vm => vm.Quantity,
                        c => c.SelectedQuantityNumericEdit.Value,
                        quantity => (decimal?)quantity,
                        value => (double?)value)
                    .DisposeWith(disposables);

                // The caption's visibility and text come one-way from ShouldViewBalance and
                // BalanceDescription.
                this.OneWayBind(this.ViewModel,
                        vm => vm.ShouldViewBalance,
                        c => c.SelectedQuantityCaptionLabel.IsVisible)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel,
                        vm => vm.BalanceDescription,
                        c => c.SelectedQuantityCaptionLabel.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
