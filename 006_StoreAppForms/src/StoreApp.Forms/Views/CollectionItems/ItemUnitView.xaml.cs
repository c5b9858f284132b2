/*
 * Turns quantity-editor input into updates of the bound ItemUnitViewModel's Quantity. Down-icon
 * and up-icon clicks, Completed and Unfocused events are each mapped to a tuple of the action, the
 * view model at that moment, the editor and the event args. The four streams are merged and
 * throttled on the main-thread scheduler, and the surviving event applies the Minimum and Maximum
 * rules before ending edit mode. A separate Focused subscription turns edit mode on, so IsEditing
 * is true from focus until the next processed change.
 */
using DevExpress.XamarinForms.Editors;
using FFImageLoading.Transformations;
using ReactiveUI;
using StoreApp.Forms.Helpers;
using StoreApp.Forms.Resources;
using StoreApp.Forms.ViewModels.CollectionItems;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System.Reactive.Threading.Tasks;
using Core.FE.XAM.Prism.Pages.Reactive;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ItemUnitView : ReactiveContentView<ItemUnitViewModel>
    {
        public ItemUnitView()
        {
            // Must run first, because SelectedQuantityNumericEdit, which every subscription below
            // uses, is created by the XAML load.
            this.InitializeComponent();

            DevExpressNumericEditHelpers.SetControlDecimalSeparator(SelectedQuantityNumericEdit);

            //  subscribe to quantity changes
            var stepDowns = Observable.FromEventPattern<HandledEventHandler, HandledEventArgs>(h => SelectedQuantityNumericEdit.DownIconClicked += h, h => SelectedQuantityNumericEdit.DownIconClicked -= h)
            .Where(_ => ViewModel != null)
            .Select(x => (ActionToBeTaken.StepDown, ViewModel, Sender: x.Sender as NumericEdit, (EventArgs)x.EventArgs));

            // Each stream captures ViewModel when the event fires, not when the throttle later
            // releases it, and is skipped while no view model is bound.
            var stepUps = Observable.FromEventPattern<HandledEventHandler, HandledEventArgs>(h => SelectedQuantityNumericEdit.UpIconClicked += h, h => SelectedQuantityNumericEdit.UpIconClicked -= h)
            .Where(_ => ViewModel != null)
            .Select(x => (ActionToBeTaken.StepUp, ViewModel, Sender: x.Sender as NumericEdit, (EventArgs)x.EventArgs));

            // Completed fires when the user confirms a typed entry, so typed values are applied as
            // a Set.
            var directModifications = Observable.FromEventPattern<EventHandler, EventArgs>(h => SelectedQuantityNumericEdit.Completed += h, h => SelectedQuantityNumericEdit.Completed -= h)
            .Where(_ => ViewModel != null)
            .Select(x => (ActionToBeTaken.Set, ViewModel, Sender: x.Sender as NumericEdit, x.EventArgs));

            // Unfocused is also treated as Set, so leaving the field commits whatever value the
            // editor holds.
            var processedDirectModifications = Observable.FromEventPattern<EventHandler<FocusEventArgs>, FocusEventArgs>(h => SelectedQuantityNumericEdit.Unfocused += h, h => SelectedQuantityNumericEdit.Unfocused -= h)
            .Where(_ => ViewModel != null)
            .Select(x => (ActionToBeTaken.Set, ViewModel, Sender: x.Sender as NumericEdit, (EventArgs)x.EventArgs));

            // Throttle emits only after 0.25 seconds without further events, so only the last
            // event of a burst is processed and earlier ones are dropped.
            Observable.Merge(stepDowns, stepUps, directModifications, processedDirectModifications)
                .Throttle(TimeSpan.FromSeconds(0.25), RxApp.MainThreadScheduler)
                .Subscribe(change =>
                {
                    var (action, itemUnit, numericEdit, args) = change;

                    // Value is a nullable decimal and is null when the editor is empty.
                    var currentValue = numericEdit.Value;
                    if (currentValue == null)
                    {
                        switch (action)
                        {
                            case ActionToBeTaken.StepDown:
                            case ActionToBeTaken.Set:
                                itemUnit.Quantity = null;
                                break;
                            case ActionToBeTaken.StepUp:
                                // Stepping up from empty proposes 1. With Minimum 5, 1 is out of
                                // range, so the quantity stays cleared instead of jumping to 1.
                                if (1 < itemUnit.Minimum || 1 > itemUnit.Maximum)
                                {
                                    itemUnit.Quantity = null;
                                }
                                else
                                {
                                    itemUnit.Quantity = 1;
                                }
                                break;
                            default:
                                itemUnit.Quantity = null;
                                break;
                        }
                    }
                    else
                    {
                        switch (action)
                        {
                            case ActionToBeTaken.StepDown:
                            case ActionToBeTaken.StepUp:
                                var newValue = 0m;
                                if (action == ActionToBeTaken.StepDown)
                                {
                                    // With a current value of 2 and a Minimum of 2, newValue is 1,
                                    // which is below the minimum, so Quantity becomes null.
                                    // Stepping below the minimum clears the quantity rather than
                                    // clamping it.
                                    newValue = currentValue.Value - 1m;
                                    if (newValue < (decimal)itemUnit.Minimum && (double)newValue < itemUnit.Minimum)
                                    {
                                        itemUnit.Quantity = null;
                                        break;
                                    }
                                    else
                                    {
                                        itemUnit.Quantity = (double)newValue;
                                        break;
                                    }
                                }
                                else
                                {
                                    newValue = currentValue.Value + 1m;
                                    // With a current value of 10 and a Maximum of 10, newValue is
                                    // 11, which is above the maximum, so Quantity stays 10.
                                    // Stepping past the maximum holds at the current value.
                                    if (newValue > (decimal)itemUnit.Maximum && (double)newValue > itemUnit.Maximum)
                                    {
                                        itemUnit.Quantity = (double)currentValue.Value;
                                        break;
                                    }
                                    else
                                    {
                                        itemUnit.Quantity = (double)newValue;
                                        break;
                                    }
                                }
                            case ActionToBeTaken.Set:
                                // A set writes the editor's value as is, with no range check in
                                // this method.
                                itemUnit.Quantity = (double)currentValue.Value;
                                break;
                            default:
                                itemUnit.Quantity = null;
                                break;
                        }
                    }

                    // Only the icon-click events carry HandledEventArgs, so Completed and
                    // Unfocused events skip this step.
                    if (args is HandledEventArgs handlable)
                    {
                        handlable.Handled = true;
                    }

                    // Ends the edit mode that the Focused subscription below turned on.
                    itemUnit.IsEditing = false;
                });

            //  subscribe to events relating to editing to set edit mode NumericEdit
            Observable.FromEventPattern<EventHandler<FocusEventArgs>, FocusEventArgs>(h => SelectedQuantityNumericEdit.Focused += h, h => SelectedQuantityNumericEdit.Focused -= h)
            .Subscribe(_ =>
            {
                // ViewModel is read once, so the null check and the assignment see the same
                // instance.
                var viewModel = ViewModel;
                if (viewModel != null)
                {
                    viewModel.IsEditing = true;
                }
            });
        }

        private void SelectedQuantityNumericEdit_OnValueChanged(object sender, EventArgs e)
        {
            if (!(sender is NumericEdit numericEdit)) return;

            var vmOpt = numericEdit.BindingContext as ItemUnitViewModel;  
        }

        /// <summary>
        /// When called for an editor bound to an ItemUnitViewModel, this marks the click handled.
        /// The quantity arithmetic itself happens in the throttled subscription in the constructor.
        /// </summary>
        private void SelectedQuantityNumericEdit_OnDownIconClicked(object sender, HandledEventArgs e)
        {
            if (!(sender is NumericEdit numericEdit)) return;
            if (!(numericEdit.BindingContext is ItemUnitViewModel)) return;
            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the down-icon handler: it marks the click handled only when the editor's
        /// BindingContext is an ItemUnitViewModel.
        /// </summary>
        private void SelectedQuantityNumericEdit_OnUpIconClicked(object sender, HandledEventArgs e)
        {
            if (!(sender is NumericEdit numericEdit)) return;
            if (!(numericEdit.BindingContext is ItemUnitViewModel)) return;
            e.Handled = true;
        }

        private void SelectedQuantityNumericEdit_OnCompleted(object sender, EventArgs e)
        {
            if (!(sender is NumericEdit numericEdit)) return;
            var vmOpt = numericEdit.BindingContext as ItemUnitViewModel;

        }

        private void SelectedQuantityNumericEdit_OnFocused(object sender, FocusEventArgs e)
        {
            if (!(sender is NumericEdit numericEdit)) return;
            var vmOpt = numericEdit.BindingContext as ItemUnitViewModel;
        }

        private void SelectedQuantityNumericEdit_OnUnfocused(object sender, FocusEventArgs e)
        {
            if (!(sender is NumericEdit numericEdit)) return;
            var vmOpt = numericEdit.BindingContext as ItemUnitViewModel;
        }
    }
}
