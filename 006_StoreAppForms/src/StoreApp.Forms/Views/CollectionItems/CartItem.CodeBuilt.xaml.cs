/*
 * Builds a cart item view in code: a vertical stack of the item's image, name, unit, a quantity
 * editor, validation text and an optional balance line. Each control binds by string path to the
 * view's BindingContext, so renaming a property there silently leaves the control at its default.
 */
using PrinoTec.Shared.Models;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class CartItem : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentView<StoreApp.Forms.ViewModels.CollectionItems.CartItemViewModel>
    {
        public CartItem()
        {
            var itemImage = new Image();
            itemImage.SetBinding(Image.SourceProperty, "DefaultImageUrl");

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var unitLabel = new Label();
            // Nested path; while SelectedUnit is null the label stays empty.
            unitLabel.SetBinding(Label.TextProperty, "SelectedUnit.Name");

            // Kept on the instance rather than in a local, so the editor stays reachable after
            // construction.
            SelectedQuantityNumericEdit = new DevExpress.XamarinForms.Editors.NumericEdit();
            SelectedQuantityNumericEdit.SetBinding(DevExpress.XamarinForms.Editors.NumericEdit.ValueProperty, "SelectedQuantity");

            var validationLabel = new Label();
            validationLabel.SetBinding(Label.TextProperty, "ValidationText");

            var balanceLabel = new Label();
            // When ShouldViewBalance is false the label is hidden and takes no space in the stack.
            balanceLabel.SetBinding(IsVisibleProperty, "ShouldViewBalance");
            balanceLabel.SetBinding(Label.TextProperty, "BalanceDescription");

            Content = new StackLayout
            {
                Children =
                {
                    itemImage,
                    nameLabel,
                    unitLabel,
                    SelectedQuantityNumericEdit,
                    validationLabel,
                    balanceLabel
                }
            };
        }
    }
}
