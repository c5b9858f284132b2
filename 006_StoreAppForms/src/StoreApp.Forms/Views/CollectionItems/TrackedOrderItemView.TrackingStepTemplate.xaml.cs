/*
 * Builds the view for one order-tracking step: a StepView bound to the step model's progress and
 * completion status, with the tab name as primary text and the full timeline as secondary text.
 * Both texts use one grey, small-font span style, and the converter is looked up in local
 * resources before application resources.
 */
using System;

using StoreApp.Forms.Models;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

namespace StoreApp.Forms.Views.CollectionItems {
    public sealed partial class TrackedOrderItemView : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentView<StoreApp.Forms.ViewModels.CollectionItems.TrackedOrderModel> {
        private StepView LoadTrackingStepTemplate() {
            var stepView = new StepView();
            stepView.SetBinding(StepView.ProgressValueProperty, nameof(OrderTrackingStepModel.ProgressValue));
            stepView.SetBinding(StepView.StatusProperty, nameof(OrderTrackingStepModel.CompleteStatusValue));

            // The secondary text is applied only while the converter reports FullTimelineValue as
            // non-empty, so steps without a timeline show just the tab name.
            var fullTimelineTrigger = new DataTrigger(typeof(StepView)) {
                Binding = new Binding(nameof(OrderTrackingStepModel.FullTimelineValue), converter: FindResource<IValueConverter>("IsNotNullOrEmptyBoolConverter")),
                Value = "True"
            };
            var fullTimelineText = new FormattedString();
            fullTimelineText.Spans.Add(CreateStepSpan(nameof(OrderTrackingStepModel.FullTimelineValue)));
            fullTimelineTrigger.Setters.Add(new Setter { Property = StepView.SecondaryFormattedTextProperty, Value = fullTimelineText });
            stepView.Triggers.Add(fullTimelineTrigger);

            var tabNameText = new FormattedString();
            tabNameText.Spans.Add(CreateStepSpan(nameof(OrderTrackingStepModel.TabName)));
            // This is set directly rather than through a trigger, so each step always shows its
            // tab name.
            stepView.SetValue(StepView.PrimaryFormattedTextProperty, tabNameText);
            return stepView;
        }

        private static Span CreateStepSpan(string path) {
            var span = new Span();
            span.SetBinding(Span.TextProperty, path);
            span.TextColor = Color.FromRgb(182, 176, 178);
            span.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Span));
            return span;
        }

        /// <summary>
        /// Checks this view's resources first, then the application's. Returns null when neither
        /// has the key or the value isn't a T.
        /// </summary>
        private T FindResource<T>(string key) where T : class {
            if (Resources.TryGetValue(key, out var value)
                || (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))) {
                return value as T;
            }
            return null;
        }
    }
}
