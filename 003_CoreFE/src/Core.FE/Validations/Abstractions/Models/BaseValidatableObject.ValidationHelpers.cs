/*
 * Validates only when the trigger is OnValueChanged; with any other trigger this call does nothing
 * and errors stay as they are.
 */
namespace Core.FE.Validations.Abstractions.Models
{
    public abstract partial class BaseValidatableObject
    {
        #region Private Methods

        private protected void ValidateIfNeeded()
        {
            if (ValidationTrigger is ValidationTrigger.OnValueChanged)
            {
                Validate();
            }
        }

        #endregion
    }
}
