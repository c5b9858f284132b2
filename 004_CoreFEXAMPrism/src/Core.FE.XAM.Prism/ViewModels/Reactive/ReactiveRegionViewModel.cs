using Prism.Regions;
using Prism.Regions.Navigation;

using ReactiveUI.Fody.Helpers;

namespace Core.FE.XAM.Prism.ViewModels.Reactive;

/// <summary>
///     Models a Prism ViewModel which has
///     ReactiveUI behavior mixed in.
/// </summary>
public class ReactiveRegionViewModel : BaseReactiveViewModel, IRegionAware, IRegionMemberLifetime
{
	/// <inheritdoc/>
	protected readonly IExceptionHandler ExceptionHandler;

	/// <inheritdoc/>
	protected readonly Core.FE.Managers.Abstractions.Interfaces.ICultureManager CultureManager;

	/// <summary>
	/// Maintains the count of executing commands.
	/// </summary>
	[DisallowNull, NotNull]
	private readonly BehaviorSubject<int> _numberOfCommandsExecuting = new(0);

	/// <summary>
	///     The observable which fires whenever the number of currently executing
	///     <see cref="IReactiveCommand" /> instances changes from 0 to 1
	///     or from 1 to 0.
	/// </summary>
	[MaybeNull, DisallowNull] private IObservable<bool> _noCommandsIsExecuting = null!;

	/// <summary>
	/// The subject representing a stream of Errors from commands or AOPHs in this ViewModel.
	/// </summary>
	[DisallowNull, NotNull]
	public Subject<Exception> Exceptions { get; } = new();

	/// <summary>
	///     Gets an IObservable which is true
	///     when no command is executing on
	///     this ViewModel.
	/// </summary>
	public IObservable<bool> NoCommandsIsExecuting => _noCommandsIsExecuting
		?? (_noCommandsIsExecuting = _numberOfCommandsExecuting
			.Select(static x => x < 1)
			.DistinctUntilChanged());

	/// <summary>
	///     ReactiveUI object property helper used
	///     to indicate that this ViewModel is busy.
	///     i.e. that a commad is executing.
	/// </summary>
	private ObservableAsPropertyHelper<bool> _isBusyOaph;

	/// <summary>
	///     Gets the AOPH prop. which allows two-way binding to an indicator or other UI element
	///     that expects to show something while some value/function on this VM is busy.
	/// </summary>
	public bool IsBusy => _isBusyOaph.Value;

	///<inheritdoc/>
	public ReactiveRegionViewModel(
		[DisallowNull] IExceptionHandler exceptionHandler,
		[DisallowNull] Core.FE.Managers.Abstractions.Interfaces.ICultureManager cultureManager)
	{
		ExceptionHandler = exceptionHandler ?? throw new ArgumentNullException(nameof(exceptionHandler));
		CultureManager = cultureManager ?? throw new ArgumentNullException(nameof(cultureManager));

		Exceptions.Subscribe(exceptionHandler.Handle).DisposeWith(Disposal);

		ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

		SetIsBusyFromIsNoCommandsExecutingObservable(NoCommandsIsExecuting);
	}

	/// <summary>
	/// Set boolean property helper to indicate that some function is executing.
	/// </summary>
	[MemberNotNull(nameof(_isBusyOaph))]
	protected void SetIsBusyFromIsNoCommandsExecutingObservable(
		[DisallowNull] IObservable<bool> noCommandsExecutingObservable)
	{
		var o = noCommandsExecutingObservable
			.Select(static isNoBodyExecuting => !isNoBodyExecuting);

		_isBusyOaph = o
			.ToProperty(
				this,
				nameof(IsBusy),
				initialValue: false,
				deferSubscription: true,
				scheduler: RxApp.MainThreadScheduler)
			.DisposeWith(Disposal);

		_isBusyOaph
			.ThrownExceptions
			.Subscribe(Exceptions)
			.DisposeWith(Disposal);
	}

	/// <summary>
	/// Use this method to add <see cref="IReactiveCommand"/>
	/// instances to the list of those which are prevented
	/// from executing concurrently with one another.
	/// You should only do this for:
	/// <see cref="IReactiveCommand"/>
	/// instances which are
	/// likely to modify the state of the program
	/// during execution.
	/// </summary>
	/// <param name="commands">
	/// The commands with which to
	/// control concurrent exeuction.
	/// </param>
	protected void RegisterNonParallelCommands([DisallowNull] params IReactiveCommand[] commands) => commands
			.Select(static isCommandExecutingStatus => isCommandExecutingStatus.IsExecuting)
			.CombineLatest()
			.Select(static changed => changed.Count(static isExecuting => isExecuting))
			.Subscribe(_numberOfCommandsExecuting)
			.DisposeWith(Disposal);

	/// <inheritdoc/>
	protected override void ReleaseManagedResources()
	{
		_numberOfCommandsExecuting.Dispose();

		base.ReleaseManagedResources();
	}

	///<inheritdoc/>
	public virtual bool IsNavigationTarget([DisallowNull] INavigationContext navigationContext) => true;

	///<inheritdoc/>
	public virtual void OnNavigatedTo([DisallowNull] INavigationContext navigationContext)
	{}

	///<inheritdoc/>
	public virtual void OnNavigatedFrom([DisallowNull] INavigationContext navigationContext)
	{}

	public virtual bool KeepAlive => true;
}
