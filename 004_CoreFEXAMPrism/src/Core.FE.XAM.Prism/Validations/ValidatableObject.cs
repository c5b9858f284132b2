/*
 * Holds an untyped value together with a list of rules that check it. Setting Value captures the
 * old value, stores the new one through SetProperty, runs ValidateIfNeeded, and then raises
 * ValueChanged with the old and new values. Validate collects the non-blank messages of the
 * failing rules into Errors before it calls UpdateIsValid.
 */
namespace Core.FE.XAM.Prism.Validations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Core.FE.Validations.Abstractions.Interfaces;
    using Core.FE.Validations.Abstractions.Models;

    public sealed class ValidatableObject : BaseObservableValidatableObject, IValidatableObject
    {
        /// <summary>
        /// Starts as an empty list, so Validate with no rules produces no errors.
        /// </summary>
        [NotNull, DisallowNull]
        private IEnumerable<IValidationRule> _validations = new List<IValidationRule>();

        [MaybeNull, AllowNull]
        private object _value;

        /// <inheritdoc />
        public override bool Validate()
        {
            // Errors holds a deferred query, so each enumeration runs Check again against the
            // Value current at that time.
            Errors = Validations
                    .Where(x => !x.Check(Value))
                    .Select(x => x.ValidationMessage)
                    .Where(message => !string.IsNullOrWhiteSpace(message));

            UpdateIsValid();
            return IsValid;
        }

        /// <inheritdoc />
        public object Value
        {
            [return: MaybeNull]
            get => _value;

            [param: AllowNull]
            set
            {
                // Captured first, because SetProperty overwrites _value before the callback runs.
                var oldValue = _value;
                SetProperty(ref _value, value, () =>
                {
                    ValidateIfNeeded();
                    // Raised after validation, and skipped when no handler is subscribed.
                    ValueChanged?.Invoke(
                        this,
                        new
                        Core.FE.Validations.Abstractions.Models.ValidatableObjectValueChangedEventArgs<object>
                            (oldValue,
                             value));
                });
            }
        }

        /// <inheritdoc />
        [NotNull, DisallowNull]
        public IEnumerable<IValidationRule> Validations
        {
            [return: NotNull]
            get => _validations;

            [param: DisallowNull]
            set => SetProperty(ref _validations, value);
        }

        /// <inheritdoc />
        public event EventHandler<ValidatableObjectValueChangedEventArgs<object>> ValueChanged;
    }
}
