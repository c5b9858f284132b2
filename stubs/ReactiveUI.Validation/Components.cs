// Stand-in for the ReactiveUI.Validation package: validation components (one rule on one property).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Validation.Collections;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.Components.Abstractions
{
    public interface IValidationComponent
    {
        bool IsValid { get; }

        IValidationText Text { get; }

        /// <summary>The current state, then every change.</summary>
        IObservable<IValidationState> ValidationStatusChange { get; }
    }

    public interface IPropertyValidationComponent : IValidationComponent
    {
        IEnumerable<string> Properties { get; }

        bool ContainsPropertyName(string propertyName, bool exclusively = false);
    }
}

namespace ReactiveUI.Validation.Components
{
    using ReactiveUI.Validation.Components.Abstractions;

    /// <summary>A rule on one view-model property whose states come from an observable; valid until it yields.</summary>
    public sealed class ObservableValidation<TViewModel, TViewModelProp> : IPropertyValidationComponent, IDisposable
    {
        private readonly BehaviorSubject<IValidationState> _state = new(ValidationState.Valid);
        private readonly IDisposable _subscription;
        private readonly string _propertyName;

        public ObservableValidation(Expression<Func<TViewModel, TViewModelProp>> viewModelProperty, IObservable<IValidationState> validationStates)
        {
            _propertyName = PropertyNames.Of(viewModelProperty);
            _subscription = validationStates.Subscribe(state => _state.OnNext(state ?? ValidationState.Valid));
        }

        public IEnumerable<string> Properties => new[] { _propertyName };

        public bool IsValid => _state.Value.IsValid;

        public IValidationText Text => _state.Value.Text;

        public IObservable<IValidationState> ValidationStatusChange => _state.AsObservable();

        /// <summary>
        /// The exclusively argument is ignored here. With only one property the answer still
        /// matches ReactiveUI.Validation, where exclusively also requires that the component covers
        /// no other property.
        /// </summary>
        public bool ContainsPropertyName(string propertyName, bool exclusively = false) =>
            string.Equals(_propertyName, propertyName, StringComparison.Ordinal);

        public void Dispose() => _subscription.Dispose();
    }

    internal static class PropertyNames
    {
        /// <summary>"vm => vm.A.B" gives "A.B".</summary>
        public static string Of(LambdaExpression expression)
        {
            var body = expression.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : expression.Body;
            var names = new List<string>();
            for (var member = body as MemberExpression; member is not null; member = member.Expression as MemberExpression)
                names.Insert(0, member.Member.Name);
            return string.Join(".", names);
        }
    }
}
