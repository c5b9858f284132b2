// Stand-in for the ReactiveUI.Validation package: the validation context of a view model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Validation.Collections;
using ReactiveUI.Validation.Components.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.Contexts
{
    /// <summary>Holds the components; it is valid when all of them are, and its text joins theirs.</summary>
    public class ValidationContext : IDisposable
    {
        private readonly object _gate = new();
        private readonly List<IValidationComponent> _validations = new();
        private readonly Dictionary<IValidationComponent, IDisposable> _subscriptions = new();
        private readonly BehaviorSubject<IValidationState> _state = new(ValidationState.Valid);

        /// <summary>
        /// The scheduler argument is ignored in this stub, so the state is recomputed at once on
        /// whatever thread changed a component, unlike ReactiveUI.Validation, which uses the
        /// scheduler it is given.
        /// </summary>
        public ValidationContext(IScheduler scheduler = null)
        {
        }

        public IReadOnlyList<IValidationComponent> Validations
        {
            get { lock (_gate) return _validations.ToArray(); }
        }

        public bool IsValid => _state.Value.IsValid;

        public IValidationText Text => _state.Value.Text;

        public IObservable<bool> Valid => _state.Select(state => state.IsValid).DistinctUntilChanged();

        public IObservable<IValidationState> ValidationStatusChange => _state.AsObservable();

        public void Add(IValidationComponent validation)
        {
            lock (_gate)
                _validations.Add(validation);
            var subscription = validation.ValidationStatusChange.Subscribe(_ => Update());
            lock (_gate)
                _subscriptions[validation] = subscription;
            Update();
        }

        public void Remove(IValidationComponent validation)
        {
            IDisposable subscription;
            lock (_gate)
            {
                _validations.Remove(validation);
                _subscriptions.Remove(validation, out subscription);
            }
            subscription?.Dispose();
            Update();
        }

        public void RemoveMany(IEnumerable<IValidationComponent> validations)
        {
            foreach (var validation in validations.ToArray())
                Remove(validation);
        }

        private void Update()
        {
            var invalid = Validations.Where(validation => !validation.IsValid).ToArray();
            _state.OnNext(invalid.Length == 0
                ? ValidationState.Valid
                : new ValidationState(false, ValidationText.Create(invalid.SelectMany(validation => validation.Text))));
        }

        public void Dispose()
        {
            RemoveMany(Validations);
            _state.OnCompleted();
        }
    }
}

namespace ReactiveUI.Validation.Abstractions
{
    public interface IValidatableViewModel
    {
        ValidationContext ValidationContext { get; }
    }
}
