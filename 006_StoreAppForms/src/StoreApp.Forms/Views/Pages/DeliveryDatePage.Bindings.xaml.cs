/*
 * Connects the delivery-date page's controls to view-model properties by name, resolved against
 * the page's binding context: busy state, calendar range and selection, time picker, a combined
 * date-time label and the continue command.
 */
using StoreApp.Forms.ViewModels.Pages;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace StoreApp.Forms.Views.Pages
{
    public partial class DeliveryDatePage
        : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentPage<DeliveryDatePageViewModel>
    {
        private void ApplyBindings()
        {
            this.SetBinding(IsBusyProperty, nameof(DeliveryDatePageViewModel.IsBusy));

            // MinDate and DisplayDate share MinimumDate, so the calendar opens on the earliest
            // selectable date.
            Calendar.SetBinding(RadCalendar.MinDateProperty, nameof(DeliveryDatePageViewModel.MinimumDate));
            Calendar.SetBinding(RadCalendar.DisplayDateProperty, nameof(DeliveryDatePageViewModel.MinimumDate));
            // TwoWay lets taps on the calendar write back to SelectedDate.
            Calendar.SetBinding(RadCalendar.SelectedDateProperty, nameof(DeliveryDatePageViewModel.SelectedDate), BindingMode.TwoWay);

            SelectedTimePicker.SetBinding(TimePicker.TimeProperty, nameof(DeliveryDatePageViewModel.SelectedTime), BindingMode.TwoWay);

            // One-way display of the combined date and time.
            FullTimeLabel.SetBinding(Label.TextProperty, nameof(DeliveryDatePageViewModel.SelectedDateTime));

            ContinueButton.SetBinding(Button.CommandProperty, nameof(DeliveryDatePageViewModel.ContinueCommand));
        }
    }
}
