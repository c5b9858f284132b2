namespace Core.FE.Validations.Abstractions.Interfaces
{
    /// <summary>A check on a value, with the message shown when it fails.</summary>
    public interface IValidationRule
    {
        string ValidationMessage { get; set; }

        bool Check(object value);
    }

    /// <inheritdoc cref="IValidationRule" />
    public interface IValidationRule<in T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
