namespace Core.FE.Validations.Abstractions.Models
{
    /// <summary>
    /// When a validatable object validates itself.
    /// </summary>
    public enum ValidationTrigger
    {
        /// <summary>Never.</summary>
        Disabled = 0,

        /// <summary>Only when <c>Validate()</c> is called.</summary>
        Manually = 1,

        /// <summary>Whenever the value changes.</summary>
        OnValueChanged = 2,

        /// <summary>Same as <see cref="OnValueChanged"/> (name used by the Prism validatable objects).</summary>
        OnDemand = OnValueChanged
    }
}
