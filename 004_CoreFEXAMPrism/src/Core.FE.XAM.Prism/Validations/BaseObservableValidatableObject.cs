/*
 * Holds a validatable object's error list, validity flag and trigger mode as bindable properties,
 * each raising change notification through SetProperty. Subclasses supply Validate; UpdateIsValid
 * sets IsValid to true only when Errors is empty, and ValidateIfNeeded runs Validate only in
 * OnDemand mode.
 */
using Core.FE.Validations.Abstractions.Models;

using Prism.Mvvm;

namespace Core.FE.XAM.Prism.Validations;

/// <summary>
///    Provides a convenient base class for validation UI elements.
/// </summary>
public abstract class BaseObservableValidatableObject : BindableBase
{
	/// <inheritdoc/>
	[DisallowNull, NotNull]
	private IEnumerable<string> _errors = Array.Empty<string>();

	/// <inheritdoc/>
	private ValidationTrigger _validationTrigger = ValidationTrigger.OnDemand;

	/// <inheritdoc/>
	private bool _isValid = true;

	///<inheritdoc/>
	public abstract bool Validate();

	public ValidationTrigger ValidationTrigger
	{
		get => _validationTrigger;
		// The callback runs only when SetProperty sees a new value, so switching to OnDemand
		// validates once, while setting the current value again does nothing.
		set => SetProperty(ref _validationTrigger, value,
			() => { if (value == ValidationTrigger.OnDemand) Validate(); });
	}

	[DisallowNull, NotNull]
	public IEnumerable<string> Errors { [return: NotNull]get => _errors; [param: DisallowNull] set => SetProperty(ref _errors, value); }

	public bool IsValid { get => _isValid; set => SetProperty(ref _isValid, value); }

	///<inheritdoc/>
	private protected void UpdateIsValid() => IsValid = !Errors.Any();

	///<inheritdoc/>
	private protected void ValidateIfNeeded()
	{
		// Any other trigger mode leaves validation to its caller.
		if (ValidationTrigger == ValidationTrigger.OnDemand)
			Validate();
	}
}
