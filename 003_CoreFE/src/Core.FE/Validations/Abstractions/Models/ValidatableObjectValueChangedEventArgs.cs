/*
 * Holds the old and new value of type T for a value-change event, both settable.
 */
using System;

namespace Core.FE.Validations.Abstractions.Models
{
    public sealed partial class ValidatableObjectValueChangedEventArgs<T> : EventArgs
    {
        #region Public Properties

        public T OldValue { get; set; }

        public T NewValue { get; set; }

        #endregion
    }
}
