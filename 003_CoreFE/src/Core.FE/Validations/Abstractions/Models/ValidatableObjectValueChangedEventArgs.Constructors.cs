/*
 * Constructors for the arguments of the ValueChanged event. The two-value constructor carries the
 * value from before the change and the value after it.
 */
namespace Core.FE.Validations.Abstractions.Models
{
    public sealed partial class ValidatableObjectValueChangedEventArgs<T>
    {
        public ValidatableObjectValueChangedEventArgs()
        {
        }

        public ValidatableObjectValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
