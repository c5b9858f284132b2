/*
 * The non-generic part shared by both validatable-object interfaces, so code can validate a value
 * and read its errors without knowing the value's type.
 */
using System.Collections.Generic;
using Core.FE.Validations.Abstractions.Models;

namespace Core.FE.Validations.Abstractions.Interfaces
{
    public interface IBaseValidatableObject : IValidity
    {
        ValidationTrigger ValidationTrigger { get; set; }

        IEnumerable<string> Errors { get; set; }

        bool Validate();
    }
}
