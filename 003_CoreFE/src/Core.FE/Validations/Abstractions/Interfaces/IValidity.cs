/*
 * Only the validity flag, which is settable rather than computed; IBaseValidatableObject builds on
 * it.
 */
namespace Core.FE.Validations.Abstractions.Interfaces
{
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
