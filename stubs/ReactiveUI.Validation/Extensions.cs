// Stand-in for the ReactiveUI.Validation package: the view-model extensions that add and clear rules.
using System;
using System.Linq;
using System.Linq.Expressions;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Components;
using ReactiveUI.Validation.Components.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.Helpers
{
    /// <summary>Disposing it takes the rule out of its context.</summary>
    public sealed class ValidationHelper : IDisposable
    {
        private readonly IValidationComponent _validation;
        private readonly ValidationContext _context;

        public ValidationHelper(IValidationComponent validation, ValidationContext context)
        {
            _validation = validation;
            _context = context;
        }

        public bool IsValid => _validation.IsValid;

        public IObservable<IValidationState> ValidationChanged => _validation.ValidationStatusChange;

        public void Dispose()
        {
            _context.Remove(_validation);
            (_validation as IDisposable)?.Dispose();
        }
    }
}

namespace ReactiveUI.Validation.Extensions
{
    public static class ValidatableViewModelExtensions
    {
        /// <summary>Adds a rule on <paramref name="viewModelProperty"/> whose states are <paramref name="validationObservable"/>.</summary>
        public static ValidationHelper ValidationRule<TViewModel, TViewModelProp>(
            this TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProp>> viewModelProperty,
            IObservable<IValidationState> validationObservable)
            where TViewModel : IValidatableViewModel
        {
            // The package's ValidationRule throws ArgumentNullException for a null view model.
            // This stub does not check for it, so a null view model only fails with
            // NullReferenceException when its ValidationContext is read on the next line.
            var validation = new ObservableValidation<TViewModel, TViewModelProp>(viewModelProperty, validationObservable);
            viewModel.ValidationContext.Add(validation);
            return new ValidationHelper(validation, viewModel.ValidationContext);
        }

        /// <summary>Takes every rule on <paramref name="viewModelProperty"/> out of the context.</summary>
        public static void ClearValidationRules<TViewModel, TViewModelProp>(
            this TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProp>> viewModelProperty)
            where TViewModel : IValidatableViewModel
        {
            var rules = viewModel.ValidationContext.Validations
                .OfType<IPropertyValidationComponent>()
                .Where(validation => validation.ContainsProperty(viewModelProperty))
                .ToArray();
            foreach (var rule in rules)
            {
                viewModel.ValidationContext.Remove(rule);
                (rule as IDisposable)?.Dispose();
            }
        }
    }

    public static class ValidatesPropertiesExtensions
    {
        public static bool ContainsProperty<TViewModel, TProp>(
            this IPropertyValidationComponent validation,
            Expression<Func<TViewModel, TProp>> propertyExpression,
            bool exclusively = false) =>
            validation.ContainsPropertyName(PropertyNames.Of(propertyExpression), exclusively);
    }
}
