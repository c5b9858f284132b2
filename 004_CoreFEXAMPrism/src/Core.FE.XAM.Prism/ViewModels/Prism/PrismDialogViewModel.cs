namespace Core.FE.XAM.Prism.ViewModels.Prism;

/// <summary> Base class for the dialog's view model. </summary>
public abstract class DialogViewModel : BaseViewModel, IDialogAware
{
	///<inheritdoc/>
	public virtual bool CanCloseDialog() => true;

	///<inheritdoc/>
	public virtual void OnDialogClosed()
	{}

	///<inheritdoc/>
	public virtual void OnDialogOpened([DisallowNull] IDialogParameters parameters)
	{}

	///<inheritdoc/>
	public virtual event Action<IDialogParameters>? RequestClose;
}
