/*
 * Wraps a tracked order in a reactive view model that derives display values from its properties.
 * Both constructors copy the source order through the base class and then call
 * SetCalculatedProperties. That method turns changes of RejectReason and StepTrackings into
 * ObservableAsPropertyHelper fields, delivers their values on the main-thread scheduler and
 * registers them with Disposal. Equality and hashing rely only on the base order's data, and
 * cloning builds a fresh model with its own subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Resources;
using StoreApp.Forms.Models;
using StoreApp.Forms.ViewModels.Abstractions;
using ReactiveUI;
using Xamarin.Forms;

namespace StoreApp.Forms.ViewModels.CollectionItems
{
    public sealed class TrackedOrderModel: TrackedOrder, IEquatable<TrackedOrderModel>, ICloneable
    {

        /// <summary>
        /// Passed as deferSubscription to every helper, so each derived value is first computed
        /// when its property is read rather than during construction.
        /// </summary>
        private const bool DeferReactiveSubs = true;
        /// <summary>
        /// One shared start step that is placed in front of every non-empty step list, so every
        /// model's list begins with the same instance.
        /// </summary>
        private static readonly OrderTrackingStepModel _startOrderTrackingStepModel = new OrderTrackingStepModel(
            new OrderTrackingStep(
                    -1,
                    AppResources._210,
                    true,
                    -1
                    )
            );


        private ObservableAsPropertyHelper<bool> _hasRejectionReasonOaph;

        public bool HasRejectionReason => _hasRejectionReasonOaph.Value;

        private ObservableAsPropertyHelper<bool> _hasStepTrackingsOaph;

        public bool HasStepTrackings => _hasStepTrackingsOaph.Value;

        private ObservableAsPropertyHelper<ReadOnlyCollection<OrderTrackingStepModel>?> _stepTrackingsModelsOaph;

        public ReadOnlyCollection<OrderTrackingStepModel>? StepTrackingsModels => _stepTrackingsModelsOaph.Value;

        
        public TrackedOrderModel(TrackedOrder trackedOrder):base(trackedOrder)
        {
            SetCalculatedProperties();
        }

        /// <summary>
        /// Copy constructor used by Clone; the helpers are not copied but rebuilt, so the clone
        /// observes its own properties.
        /// </summary>
        public TrackedOrderModel(TrackedOrderModel trackedOrderModel) : base(trackedOrderModel)
        {
            SetCalculatedProperties();
        }

        public TrackedOrderModel Clone()
		{
            return new TrackedOrderModel(this);
		}

        /// <summary>
        /// Tells the nullable analysis that the three helper fields are assigned once this returns,
        /// which is why the constructors need no other initialisation.
        /// </summary>
        [MemberNotNull(nameof(_hasRejectionReasonOaph), nameof(_hasStepTrackingsOaph), nameof(_stepTrackingsModelsOaph))]
        private void SetCalculatedProperties()
        {
            Func<OrderTrackingStep[]?, bool> itStepTrackingHasEntries = stepTrackings => stepTrackings != null && stepTrackings.Length > 0;

            // A single observable of StepTrackings feeds both step-related helpers, so they react
            // to the same property changes.
            IObservable<OrderTrackingStep[]?> icalSteptackingsPropChanges = this.WhenAnyValue(vm => vm.StepTrackings);
            {
                _hasRejectionReasonOaph = this.WhenAnyValue(vm => vm.RejectReason)
                    .Select(rejectReason => !string.IsNullOrWhiteSpace(rejectReason))
                    .ToProperty(this, nameof(HasRejectionReason), deferSubscription: DeferReactiveSubs, scheduler: RxApp.MainThreadScheduler)
                    .DisposeWith(Disposal);
            }

            #region Compute Step trackings

            {
                
                _hasStepTrackingsOaph = icalSteptackingsPropChanges
                    .Select(stepTrackings => itStepTrackingHasEntries(stepTrackings))
                    .ToProperty(this, nameof(HasStepTrackings), deferSubscription: DeferReactiveSubs, scheduler: RxApp.MainThreadScheduler)
                    .DisposeWith(Disposal);

                _stepTrackingsModelsOaph = icalSteptackingsPropChanges
                    .Select(delegate (OrderTrackingStep[]? stepTrackings)
                    {
                        // Null and empty arrays both give null, matching HasStepTrackings being
                        // false; for example, three steps give a four-item list with the start
                        // step first.
                        if (stepTrackings != null && stepTrackings.Length > 0)
                            //we have to build a non-observable collection here which won't get observed means won't notify binca - the conversion from OrderTrackingStep to OrderTrackingStepModel is effectively the observer and next we want to notify UI about some change to trigger list refresh
                            return stepTrackings.Select(stepTracking => new OrderTrackingStepModel(stepTracking))
                                .Prepend(_startOrderTrackingStepModel)
                                .ToList().AsReadOnly();
                        else
                            return null;
                    })
                    .ToProperty<TrackedOrderModel, ReadOnlyCollection<OrderTrackingStepModel>?>(source: this, property: nameof(StepTrackingsModels), initialValue: null, deferSubscription: DeferReactiveSubs, scheduler: RxApp.MainThreadScheduler)
                    .DisposeWith(Disposal);
            }
            #endregion
        }
       

        public override bool Equals(object? other)
        {
            // Reference identity short-circuits; otherwise the object must be a TrackedOrderModel
            // whose base data compares equal.
            return ReferenceEquals(this, other) || other is TrackedOrderModel otherTyped && EqualsInner(otherTyped);
        }

        private bool EqualsInner(TrackedOrderModel other)
        {
            
            return base.EqualsInner(other);
        }

        /// <summary>
        /// Only the base hash is mixed in, so models that are equal through the base comparison
        /// also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(base.GetHashCode());
            return hash.ToHashCode();
        }

        /// <summary>
        /// The static object.Equals handles null operands before it calls the Equals override.
        /// </summary>
        public static bool operator ==(TrackedOrderModel? left, TrackedOrderModel? right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(TrackedOrderModel? left, TrackedOrderModel? right)
        {
            return !Equals(left, right);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// A null argument is never equal; otherwise this follows the same rule as the object
        /// overload.
        /// </summary>
        public bool Equals(TrackedOrderModel? other)
        {
            return other is not null && (ReferenceEquals(this, other) || EqualsInner(other));
        }
    }
}
