/*
 * Code-behind for a cart row whose NumericEdit quantity control writes into the row's
 * CartItemViewModel.SelectedQuantity. Each handler first checks that the sender is a NumericEdit
 * bound to a CartItemViewModel, and does nothing otherwise. Up and down icon clicks step the value
 * by one, kept within the view model's Minimum and Maximum. Completion and focus loss copy the
 * typed value across, and an empty editor counts as zero.
 */
using System;
using System.ComponentModel;
using Core.FE.XAM.Prism.Pages.Reactive;
using DevExpress.XamarinForms.Editors;
using StoreApp.Forms.Helpers;
using StoreApp.Forms.ViewModels.CollectionItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class CartItem : ReactiveContentView<CartItemViewModel>
    {

        public CartItem()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates SelectedQuantityNumericEdit from the
            // XAML; before that the field is null.
            SelectedQuantityNumericEdit.SetControlDecimalSeparator();
        }

        private void SelectedQuantityNumericEdit_OnValueChanged(object sender, EventArgs e)
        {
            if (!(sender is NumericEdit control)) return;
            if (!(control.BindingContext is CartItemViewModel viewModel)) return;
        }

        private void SelectedQuantityNumericEdit_OnDownIconClicked(object sender, HandledEventArgs e)
        {
            if (!(sender is NumericEdit control)) return;
            if (!(control.BindingContext is CartItemViewModel viewModel)) return;
            //decrement by 1 value
            decimal newValue;
            if (control.Value != null)
                newValue = (decimal) control.Value;
            else
            {
                // An empty editor counts as zero, so a decrement sets the quantity to 0 instead of
                // stepping from an unknown value.
                viewModel.SelectedQuantity = 0;
                e.Handled = true;
                return;
            }

            newValue = newValue - 1;
            // The step is rejected only when both the decimal and the double comparisons put it
            // below Minimum. For example, Minimum 1 and value 1 give 0, so the quantity stays 1.
            if (newValue < (decimal) viewModel.Minimum && (double) newValue < viewModel.Minimum)
            {
                // The click is still marked handled, so the rejected decrement changes nothing.
                e.Handled = true; //just reject it!
                return;
            }

            try
            {
                // If a cast throws, Handled stays false and the quantity keeps its old value.
                viewModel.SelectedQuantity = (double) newValue;
                e.Handled = true;
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
        }

        private void SelectedQuantityNumericEdit_OnUpIconClicked(object sender, HandledEventArgs e)
        {
            if (!(sender is NumericEdit control)) return;
            if (!(control.BindingContext is CartItemViewModel viewModel)) return;
            decimal newValue;
            if (control.Value != null)
                newValue = (decimal) control.Value;
            else
            {
                try
                {
                    // From an empty editor, an increment tries 1 and sets it only if 1 lies within
                    // Minimum and Maximum. For example, with Minimum 2 nothing is set, but the
                    // click is still marked handled.
                    if (!(1 < viewModel.Minimum || 1 > viewModel.Maximum)) viewModel.SelectedQuantity = 1;
                    e.Handled = true;
                }
                catch (InvalidCastException)
                {
                }
                catch (OverflowException)
                {
                }

                return;
            }

            try
            {
                newValue = newValue + 1;
                // Casting Maximum from double to decimal throws OverflowException when it is out
                // of decimal range, and that case is caught below. For example, with Maximum 5 and
                // value 5 the step gives 6, so the assignment is skipped and the quantity stays 5.
                if (!(newValue > (decimal) viewModel.Maximum && (double) newValue > viewModel.Maximum)) viewModel.SelectedQuantity = (double) newValue;
                e.Handled = true;
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
        }

        private void SelectedQuantityNumericEdit_OnCompleted(object sender, EventArgs e)
        {
            if (!(sender is NumericEdit control)) return;
            if (!(control.BindingContext is CartItemViewModel viewModel)) return;
            decimal newValue;
            if (control.Value != null)
                newValue = (decimal) control.Value;
            else
            {
                // Clearing the editor and confirming resets the quantity to 0.
                viewModel.SelectedQuantity = 0;
                
                return;
            }

            try
            {
                viewModel.SelectedQuantity =  (double) newValue;
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
        }

        private void SelectedQuantityNumericEdit_OnFocused(object sender, FocusEventArgs e)
        {
            if (!(sender is NumericEdit control)) return;
            if (!(control.BindingContext is CartItemViewModel viewModel)) return;
        }

        private void SelectedQuantityNumericEdit_OnUnfocused(object sender, FocusEventArgs e)
        {
            // Repeats the completion logic, so a typed value is committed even when the user
            // leaves the field without confirming.
            if (!(sender is NumericEdit control)) return;
            if (!(control.BindingContext is CartItemViewModel viewModel)) return;
            decimal newValue;
            if (control.Value != null)
                newValue = (decimal) control.Value;
            else
            {
                viewModel.SelectedQuantity = 0;
                
                return;
            }

            try
            {
                viewModel.SelectedQuantity =  (double) newValue;
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
        }
    }
}
