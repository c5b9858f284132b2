/*
 * Wraps a validatable object in a Prism command that calls its Validate on execution and discards
 * the result.
 */
using Core.FE.Validations.Abstractions.Interfaces;

using Prism.Commands;

namespace Core.FE.XAM.Prism.Validations;

public abstract class BaseValidationsHandler<T> : DelegateCommand
{
	///<inheritdoc/>
	protected BaseValidationsHandler([DisallowNull] IBaseValidatableObject validatableObject) : base(() => validatableObject.Validate())
	{}
}
