/*
 * Builds in code a vertical panel showing one tracked order: its id, order date and time, delivery
 * date and time or a pending label, tracking steps, status and rejection reason. Every binding is
 * a property path resolved against the inherited binding context, which is expected to be a
 * TrackedOrderModel, so the labels refresh as that model changes.
 */
using PrinoTec.Shared;
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.CollectionItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.CollectionItems
{
    public sealed partial class TrackedOrderItemView : ReactiveContentView<TrackedOrderModel>
    {
        private View BuildOrderDetails()
        {
            var orderIdLabel = new Label();
            orderIdLabel.SetBinding(Label.TextProperty, nameof(TrackedOrderModel.OrderId));

            var orderDateLabel = new Label();
            // OrderDate feeds two labels: "{0:d}" gives the short date and "{0:t}" the short time,
            // both in the current culture's format.
            orderDateLabel.SetBinding(Label.TextProperty, nameof(TrackedOrderModel.OrderDate), stringFormat: "{0:d}");

            var orderTimeLabel = new Label();
            orderTimeLabel.SetBinding(Label.TextProperty, nameof(TrackedOrderModel.OrderDate), stringFormat: "{0:t}");

            var deliveryDateLabel = new Label();
            deliveryDateLabel.SetBinding(Label.TextProperty, nameof(TrackedOrderModel.DeliveryDate), stringFormat: "{0:d}");

            var deliveryTimeLabel = new Label();
            deliveryTimeLabel.SetBinding(Label.TextProperty, nameof(TrackedOrderModel.DeliveryDate), stringFormat: "{0:t}");

            var deliveryLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { deliveryDateLabel, deliveryTimeLabel }
            };
            // When DeliveryDate is null, this trigger hides the whole delivery row instead of
            // showing two empty labels.
            deliveryLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding(nameof(TrackedOrderModel.DeliveryDate)),
                Value = null,
                Setters = { new Setter { Property = IsVisibleProperty, Value = false } }
            });

            // Starts hidden and is shown by the opposite trigger, so exactly one of the delivery
            // row and this label is visible for a given DeliveryDate.
            var deliveryPendingLabel = new Label { IsVisible = false };
            deliveryPendingLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(TrackedOrderModel.DeliveryDate)),
                Value = null,
                Setters = { new Setter { Property = IsVisibleProperty, Value = true } }
            });

            var stepsLayout = new StackLayout();
            // BindableLayout adds one child per item in StepTrackingsModels and rebuilds them when
            // that source is replaced.
            stepsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(TrackedOrderModel.StepTrackingsModels));

            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, nameof(TrackedOrderModel.OrderStatus));

            var rejectReasonLabel = new Label();
            rejectReasonLabel.SetBinding(Label.TextProperty, nameof(TrackedOrderModel.RejectReason));

            var rejectionLayout = new StackLayout
            {
                Children = { rejectReasonLabel }
            };
            // The rejection block is shown only while HasRejectionReason is true.
            rejectionLayout.SetBinding(IsVisibleProperty, nameof(TrackedOrderModel.HasRejectionReason));
            // "." binds the block's context to the inherited model itself, so RejectReason
            // resolves against the same order.
            rejectionLayout.SetBinding(BindingContextProperty, ".");

            // Children are listed in on-screen order from top to bottom.
            return new StackLayout
            {
                Children =
                {
                    orderIdLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { orderDateLabel, orderTimeLabel }
                    },
                    deliveryLayout,
                    deliveryPendingLabel,
                    stepsLayout,
                    statusLabel,
                    rejectionLayout
                }
            };
        }
    }
}
