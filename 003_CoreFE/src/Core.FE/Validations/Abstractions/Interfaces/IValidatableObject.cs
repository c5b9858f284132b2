using System;
using System.Collections.Generic;
using Core.FE.Validations.Abstractions.Models;

namespace Core.FE.Validations.Abstractions.Interfaces
{
    /// <summary>A value checked by its rules; <see cref="IBaseValidatableObject.Errors"/> holds the messages of the failed ones.</summary>
    public interface IValidatableObject : IBaseValidatableObject
    {
        object Value { get; set; }

        IEnumerable<IValidationRule> Validations { get; set; }

        event EventHandler<ValidatableObjectValueChangedEventArgs<object>> ValueChanged;
    }

    /// <inheritdoc cref="IValidatableObject" />
    public interface IValidatableObject<T> : IBaseValidatableObject
    {
        T Value { get; set; }

        IEnumerable<IValidationRule<T>> Validations { get; set; }

        event EventHandler<ValidatableObjectValueChangedEventArgs<T>> ValueChanged;
    }
}
