/*
 * Wraps an order tracking step and derives display values from its Date, MaximumDate and
 * IsComplete properties through ReactiveUI pipelines built in SetCalculatedProperties, which both
 * constructors call. A one-second clock feeds the remaining time. The remaining time, the total
 * step span and the completion flag together give a progress percentage. That percentage decides
 * the step status, and the status plus the remaining time produce a localized countdown text. Each
 * pipeline is exposed through an ObservableAsPropertyHelper that is added to the inherited
 * Disposal and read by a public getter. Equality and cloning reuse the base step's equality and
 * copy constructor.
 */
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using ReactiveUI;
using Syncfusion.XForms.ProgressBar;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace StoreApp.Forms.Models
{
    public sealed class OrderTrackingStepModel : OrderTrackingStep, IEquatable<OrderTrackingStepModel>, ICloneable
    {
        /// <summary>
        /// With deferred subscription, a helper subscribes to its pipeline only when its Value is
        /// first read, so no clock runs until some getter is used.
        /// </summary>
        private const bool DeferReactiveSubs = true; // Required for animation
        /// <summary>
        /// Progress values are percentages on a 0 to 100 scale. 95 is used for a step that is due
        /// or overdue but not flagged complete, so its status stays InProgress rather than
        /// Completed.
        /// </summary>
        private const double DoneProgressValue = 100;
        private const double AlmostDoneProgressValue = 95;
        private const double NotDoneProgressValue = 0;
        /// <summary>
        /// Tolerance used when matching a progress double against exactly 100 or exactly 0 to pick
        /// a status.
        /// </summary>
        private const double DoubleComparisonPrecision = 1e-8;

        private ObservableAsPropertyHelper<TimeSpan?> _totalStepTimeOaph;
        private ObservableAsPropertyHelper<TimeSpan?> _remainingStepTimeOaph;
        private ObservableAsPropertyHelper<double> _progressValueOaph;
        private ObservableAsPropertyHelper<StepStatus> _completeStatusValueOaph;
        private ObservableAsPropertyHelper<string?> _fullDateValueOaph;
        private ObservableAsPropertyHelper<string?> _dateValueOaph;
        private ObservableAsPropertyHelper<string?> _timeValueOaph;
        private ObservableAsPropertyHelper<string?> _fullMaximumDateValueOaph;
        private ObservableAsPropertyHelper<string?> _maximumDateValueOaph;
        private ObservableAsPropertyHelper<string?> _maximumTimeValueOaph;
        private ObservableAsPropertyHelper<string?> _fullTimelineValueOaph;

        public TimeSpan? TotalStepTime => _totalStepTimeOaph.Value;
        public TimeSpan? RemainingStepTime => _remainingStepTimeOaph.Value;
        public double ProgressValue => _progressValueOaph.Value;
        public StepStatus CompleteStatusValue => _completeStatusValueOaph.Value;
        public string? FullDateValue => _fullDateValueOaph.Value;
        public string? DateValue => _dateValueOaph.Value;
        public string? TimeValue => _timeValueOaph.Value;
        public string? FullMaximumDateValue => _fullMaximumDateValueOaph.Value;
        public string? MaximumDateValue => _maximumDateValueOaph.Value;
        public string? MaximumTimeValue => _maximumTimeValueOaph.Value;
        public string? FullTimelineValue => _fullTimelineValueOaph.Value;

        /// <summary>
        /// Both constructors copy the step through the base and then build a fresh set of
        /// pipelines, so a copy never shares subscriptions with its source.
        /// </summary>
        public OrderTrackingStepModel(OrderTrackingStep trackingStep) : base(trackingStep)
        {
            SetCalculatedProperties();
        }

        public OrderTrackingStepModel(OrderTrackingStepModel orderTrackingStepModel) : base(orderTrackingStepModel)
        {
            SetCalculatedProperties();
        }

        public OrderTrackingStepModel Clone() => new OrderTrackingStepModel(this);

        /// <summary>
        /// MemberNotNull tells the nullable analysis that all eleven helper fields are assigned
        /// when this method returns, which lets the constructors leave them non-nullable.
        /// </summary>
        [MemberNotNull(nameof(_totalStepTimeOaph), nameof(_remainingStepTimeOaph), nameof(_progressValueOaph), nameof(_completeStatusValueOaph), nameof(_fullDateValueOaph), nameof(_dateValueOaph), nameof(_timeValueOaph), nameof(_fullMaximumDateValueOaph), nameof(_maximumDateValueOaph), nameof(_maximumTimeValueOaph), nameof(_fullTimelineValueOaph))]
        private void SetCalculatedProperties()
        {
            var isCompleteObservable = this.WhenAnyValue(vm => vm.IsComplete);
            var dateObservable = this.WhenAnyValue(vm => vm.Date);
            var maximumDateObservable = this.WhenAnyValue(vm => vm.MaximumDate);
            // Interval first fires one second after subscription, and since it is cold, every
            // subscription to a chain that includes it starts its own timer. Until the first tick,
            // the combined pipelines emit nothing and their properties keep their initial values.
            var currentTimeObservable = Observable.Interval(TimeSpan.FromSeconds(1)).Timestamp()
                .Select(t => t.Timestamp.LocalDateTime);

            // Example: Date 10:00 and MaximumDate 10:30 give 30 minutes. A MaximumDate earlier
            // than Date gives a negative span, which the progress step treats as almost done.
            var totalStepTimeObservable = dateObservable.CombineLatest(maximumDateObservable)
                .Select(changed =>
                {
                    // If either value was null, the timespan is null
                    if (changed.Item1 is not DateTime date || changed.Item2 is not DateTime maximumDate)
                        return (TimeSpan?)null;

                    return maximumDate - date;
                });

            _totalStepTimeOaph = totalStepTimeObservable
                .ToProperty(this, nameof(TotalStepTime), deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Because the clock value changes every second, DistinctUntilChanged mainly suppresses
            // repeated nulls while MaximumDate is null.
            var remainingStepTimeObservable = maximumDateObservable.CombineLatest(currentTimeObservable)
                .Select(changed =>
                {
                    // If the maximum date was null, the timespan is null
                    if (changed.Item1 is not DateTime maximumDate)
                        return default(TimeSpan?);

                    // This one can actually be negative.
                    return maximumDate - changed.Item2;
                })
                .DistinctUntilChanged();

            _remainingStepTimeOaph = remainingStepTimeObservable
                .ToProperty(this, nameof(RemainingStepTime), deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // CombineLatest emits only after all three sources have produced a value, so progress
            // stays at its initial 0 until the first clock tick. The checks run in a fixed order,
            // and the completion flag always wins over any timing.
            var progressValueObservable = 
                isCompleteObservable.CombineLatest(totalStepTimeObservable, remainingStepTimeObservable)
                    .Select(changed =>
                    {
                        // If the step is complete, progress is solid at 100%
                        if (changed.Item1)
                            return DoneProgressValue;

                        // To compute a step progress value, we need both the total time and remaining step time
                        if (changed.Item2 is not TimeSpan { } totalStepTime || changed.Item3 is not TimeSpan { } remainingStepTime)
                            return NotDoneProgressValue;

                        // We always want it to show near 100% if the step looks like it can be due any minute now
                        if (remainingStepTime <= TimeSpan.Zero)
                            return AlmostDoneProgressValue;

                        // Sometimes the total step time is zero, but this would be a division by zero scenario
                        if (totalStepTime <= TimeSpan.Zero)
                            return AlmostDoneProgressValue;

                        // We shouldn't be "done" (100%) if the remaining step time is longer than the total step time
                        if (remainingStepTime > totalStepTime)
                            return NotDoneProgressValue;

                        // In this scenario, we have a proper step duration and a remaining time, so percent = elapsed / total * 100
                        var elapsedStepTime = totalStepTime - remainingStepTime;
                        // Ticks are divided as decimals to keep precision before converting back.
                        // Example: total 10 minutes and remaining 4 minutes give elapsed 6
                        // minutes, and 6 / 10 * 100 = 60.
                        var progress = (double)((decimal)elapsedStepTime.Ticks / totalStepTime.Ticks * 100);

                        return progress;
                    })                    
                    .DistinctUntilChanged();

            // The main thread scheduler raises the property change on the UI thread.
            _progressValueOaph = progressValueObservable
                .ToProperty(this, nameof(ProgressValue), initialValue: 0, deferSubscription: DeferReactiveSubs, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            // Status follows the progress value rather than IsComplete directly. 100 maps to
            // Completed and 0 to NotStarted, while 60 or the overdue value 95 map to InProgress. A
            // remaining time longer than the total yields 0, so that step shows as NotStarted.
            var completeStatusValueObservable = progressValueObservable.Select(progressValue => 
                Math.Abs(progressValue - DoneProgressValue) < DoubleComparisonPrecision ? StepStatus.Completed :
                    (Math.Abs(progressValue - NotDoneProgressValue) < DoubleComparisonPrecision ? StepStatus.NotStarted : StepStatus.InProgress));

            _completeStatusValueOaph = completeStatusValueObservable
                .ToProperty(this, nameof(CompleteStatusValue), initialValue: StepStatus.NotStarted, deferSubscription: DeferReactiveSubs, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            // No culture is passed, so these patterns use the current culture. hh is a 12-hour
            // clock with the tt designator, so 14:05 shows as 02:05 PM in an English culture. A
            // null date gives a null string.
            _fullDateValueOaph = dateObservable
                .Select(date => date?.ToString("dd/MM/yyyy hh:mm tt"))
                .ToProperty(this, nameof(FullDateValue), initialValue: default, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);
            
            _dateValueOaph = dateObservable
                .Select(date => date?.ToString("dd/MM/yyyy"))
                .ToProperty(this, nameof(DateValue), initialValue: default, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);
            _timeValueOaph = dateObservable
                .Select(date => date?.ToString("hh:mm tt"))
                .ToProperty(this, nameof(TimeValue), initialValue: default, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // The same three formats are applied to MaximumDate.
            _fullMaximumDateValueOaph = maximumDateObservable
                .Select(date => date?.ToString("dd/MM/yyyy hh:mm tt"))
                .ToProperty(this, nameof(FullMaximumDateValue), initialValue: default, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            _maximumDateValueOaph = maximumDateObservable
                .Select(date => date?.ToString("dd/MM/yyyy"))
                .ToProperty(this, nameof(MaximumDateValue), initialValue: default, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);
            _maximumTimeValueOaph = maximumDateObservable
                .Select(date => date?.ToString("hh:mm tt"))
                .ToProperty(this, nameof(MaximumTimeValue), initialValue: default, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // The text is built on the task pool and marshalled back to the main thread by the
            // scheduler given to ToProperty below.
            var computedFullTimeline = completeStatusValueObservable.CombineLatest(remainingStepTimeObservable)
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Select(changed =>
                {
                    var isCompleted = changed.Item1 == StepStatus.Completed;
                    var remainingStepTime = changed.Item2;

                    // A completed step, or one without a MaximumDate, has no countdown text.
                    if (isCompleted)
                        return null;

                    if (remainingStepTime == null)
                        return null;

                    // Branches go from coarsest to finest. Example: 2.5 hours left has TotalDays
                    // below 1, so ceiling(2.5) = 3 goes to _213. 90 seconds gives ceiling(1.5) = 2
                    // minutes for _212. Exactly one day is not above 1, so it falls to the hours
                    // branch as 24. The day branch passes whole Days, Hours and Minutes components
                    // without rounding. Overdue or at most one minute left both show 1.
                    if (remainingStepTime <= TimeSpan.Zero)
                        return String.Format(AppResources._211, Environment.NewLine, string.Format(AppResources._212, (1).ToString(CultureInfo.InvariantCulture)));
                    else if (remainingStepTime.Value.TotalDays > 1)
                        return String.Format(AppResources._211, Environment.NewLine, string.Format(AppResources._214, remainingStepTime.Value.Days.ToString(CultureInfo.InvariantCulture), remainingStepTime.Value.Hours.ToString(CultureInfo.InvariantCulture), remainingStepTime.Value.Minutes.ToString(CultureInfo.InvariantCulture)));
                    else if (remainingStepTime.Value.TotalHours > 1)
                        return String.Format(AppResources._211, Environment.NewLine, string.Format(AppResources._213, ((int)Math.Ceiling(remainingStepTime.Value.TotalHours)).ToString(CultureInfo.InvariantCulture)));
                    else if (remainingStepTime.Value.TotalMinutes > 1)
                        return String.Format(AppResources._211, Environment.NewLine, String.Format(AppResources._212, ((int)Math.Ceiling(remainingStepTime.Value.TotalMinutes)).ToString(CultureInfo.InvariantCulture)));
                    else
                        return String.Format(AppResources._211, Environment.NewLine, String.Format(AppResources._212, (1).ToString(CultureInfo.InvariantCulture)));
                })
                .DistinctUntilChanged();

            _fullTimelineValueOaph = computedFullTimeline
                .ToProperty(this, nameof(FullTimelineValue), initialValue: default, deferSubscription: DeferReactiveSubs, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

        }

        #region Equality

        /// <summary>
        /// Equality defers entirely to the base step, so the derived display properties never take
        /// part.
        /// </summary>
        private bool EqualsInner(OrderTrackingStepModel other)
        {
            return base.EqualsInner(other);
        }

        public override bool Equals(object? other)
        {
            if (ReferenceEquals(this, other))
                return true;

            return other is OrderTrackingStepModel v && EqualsInner(v);
        }

        /// <summary>
        /// The hash is built only from the base hash, which matches EqualsInner comparing only base
        /// state.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(base.GetHashCode());
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Static object.Equals handles null on either side and otherwise calls the overridden
        /// Equals(object).
        /// </summary>
        public static bool operator ==(OrderTrackingStepModel? left, OrderTrackingStepModel? right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(OrderTrackingStepModel? left, OrderTrackingStepModel? right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// The explicit ICloneable member returns the typed clone, boxed as object.
        /// </summary>
        object ICloneable.Clone() => this.Clone();

        public bool Equals(OrderTrackingStepModel? other)
        {
            // other != null goes through the overloaded operator, which resolves via object.Equals
            // and does not recurse into this method.
            return other != null && (ReferenceEquals(this, other) || EqualsInner(other));
        }

        #endregion
    }
}
