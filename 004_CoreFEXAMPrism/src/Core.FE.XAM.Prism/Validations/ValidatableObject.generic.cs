/*
 * Typed version of ValidatableObject. Rules receive T directly, and ValueChanged carries typed old
 * and new values. On a set, Value keeps the same order as the untyped version: capture the old
 * value, store the new one, validate if needed, then notify. Validate gathers non-blank messages
 * from failing rules into Errors and then refreshes IsValid.
 */
namespace Core.FE.XAM.Prism.Validations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Core.FE.Validations.Abstractions.Interfaces;
    using Core.FE.Validations.Abstractions.Models;

    /// <inheritdoc cref="ValidatableObject" />
    /// <inheritdoc cref="IValidatableObject{T}" />
    public sealed class ValidatableObject<T> : BaseObservableValidatableObject, IValidatableObject<T>
    {
        /// <summary>
        /// Assigned in the constructor, so the getter never returns null before the first
        /// assignment.
        /// </summary>
        [NotNull, DisallowNull]
        private IEnumerable<IValidationRule<T>> _validations;

        /// <summary>
        /// Starts as default(T), which is null for reference types and zero for numeric types.
        /// </summary>
        private T _value;

        /// <inheritdoc />
        public override bool Validate()
        {
            // The query is deferred, so the rules are re-run against Value on every enumeration of
            // Errors.
            Errors = Validations
                    .Where(validationRule => !validationRule.Check(Value))
                    .Select(v => v.ValidationMessage)
                    .Where(message => !string.IsNullOrWhiteSpace(message));

            UpdateIsValid();
            return IsValid;
        }

        /// <inheritdoc />
        public T Value
        {
            get => _value;
            set
            {
                // Must be read before SetProperty, because the callback would otherwise see the
                // new value as the old one.
                var oldValue = _value;
                SetProperty(ref _value, value, () =>
                {
                    ValidateIfNeeded();
                    ValueChanged?.Invoke(
                        this,
                        new
                        ValidatableObjectValueChangedEventArgs<T>(oldValue,
                                                                  value));
                });
            }
        }

        /// <inheritdoc />
        public IEnumerable<IValidationRule<T>> Validations
        {
            [return: NotNull]
            get => _validations;

            [param: DisallowNull]
            set => SetProperty(ref _validations, value);
        }

        /// <inheritdoc />
        public event EventHandler<ValidatableObjectValueChangedEventArgs<T>> ValueChanged;

        /// <summary>Initializes a new instance of the <see cref="ValidatableObject{T}"/> class.</summary>
        public ValidatableObject()
        {
            // An empty rule list means Validate reports no errors and nothing fails.
            _validations = new List<IValidationRule<T>>();
        }
    }
}
