using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.Orders;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using Prism.Navigation;
using StoreApp.Forms.Models;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Tests.App;
using Syncfusion.XForms.ProgressBar;
using Xunit;

namespace StoreApp.Tests.Jobs
{
    // The rules the order jobs rest on: which statuses allow cancelling and modifying, and the tracking steps' states.
    [Collection(AppCollection.Name)]
    public sealed class CheckoutRulesTests
    {
        [Theory]
        [InlineData(OrderStatus.New, true, true)]
        [InlineData(OrderStatus.Accepted, true, false)]
        [InlineData(OrderStatus.OnProcess, false, false)]
        [InlineData(OrderStatus.Finished, false, false)]
        [InlineData(OrderStatus.Cancelled, false, false)]
        [InlineData(OrderStatus.Rejected, false, false)]
        public async Task An_order_is_cancelled_while_new_or_accepted_and_modified_while_new(OrderStatus status, bool cancel, bool modify)
        {
            var details = CheckoutJobsTests.Resolve<TrackedOrderDetailsPageViewModel>();
            details.Initialize(new NavigationParameters { { "TrackedOrder", new TrackedOrder(0, 0, DateTime.Now, 0, status, null, null, null) } });
            await AppFixture.WaitUntil(() => details.CancelOrderCommand.CanExecute.FirstAsync().Wait() == cancel
                && details.GoToModifyOrderCommand.CanExecute.FirstAsync().Wait() == modify);
        }

        [Theory]
        [InlineData(true, null, null, StepStatus.Completed)]
        [InlineData(false, -1.0, 2.0, StepStatus.InProgress)]
        [InlineData(false, -3.0, -1.0, StepStatus.InProgress)]
        [InlineData(false, null, null, StepStatus.NotStarted)]
        public async Task A_tracking_step_is_done_running_or_not_started(bool isComplete, double? startOffsetHours, double? dueOffsetHours, StepStatus expected)
        {
            var step = new OrderTrackingStepModel(new OrderTrackingStep(2, "Confirmation", isComplete, 2, null,
                startOffsetHours is { } start ? DateTime.Now.AddHours(start) : null, dueOffsetHours is { } due ? DateTime.Now.AddHours(due) : null));
            await AppFixture.WaitUntil(() => step.CompleteStatusValue == expected && step.ProgressValue >= 0, 5);
        }
    }
}
