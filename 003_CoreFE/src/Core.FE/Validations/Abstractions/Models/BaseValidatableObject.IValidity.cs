/*
 * Keeps IsValid in step with Errors: true exactly when Errors yields no entries, false otherwise.
 */
using System.Linq;
using Core.FE.Validations.Abstractions.Interfaces;

namespace Core.FE.Validations.Abstractions.Models
{
    public abstract partial class BaseValidatableObject : IValidity
    {
        #region Private Methods

        private protected void UpdateIsValid()
        {
            IsValid = !Errors.Any();
        }

        #endregion
    }
}
