using Core.FE.XAM.Prism.ViewModels.Abstractions.Interfaces;

using Prism.Navigation;

using ReactiveUI.Fody.Helpers;

namespace Core.FE.XAM.Prism.ViewModels.Reactive;

/// <summary>
///     Models a Prism ViewModel which has
///     ReactiveUI behavior mixed in.
/// </summary>
public abstract class ReactivePageViewModel : BaseReactiveViewModel, IInitialize, INavigationServiceHolder
{
	/// <summary> Maintains the count of executing commands. </summary>
	[DisallowNull, NotNull]
	private readonly BehaviorSubject<int> _numberOfCommandsExecuting = new(0);

	/// <summary>
	///     The observable which fires whenever the number of currently executing
	///     <see cref="IReactiveCommand" /> instances changes from 0 to 1
	///     or from 1 to 0.
	/// </summary>
	[MaybeNull, DisallowNull] private IObservable<bool> _noCommandsIsExecuting = null!;

	/// <summary>
	///     ReactiveUI object property helper used
	///     to indicate that this ViewModel is busy.
	///     i.e. that a commad is executing.
	/// </summary>
	private ObservableAsPropertyHelper<bool> _isBusyOaph;

	/// <summary>
	///     The string title to use for whatever view this VM is serving as
	///     the a backend for.
	/// </summary>
	[MaybeNull, AllowNull] private string? _title;

	/// <summary>
	/// The manager giving knowledge of cultural-framed text.
	/// </summary>
	[DisallowNull, NotNull]
	public Core.FE.Managers.Abstractions.Interfaces.ICultureManager CultureManager { get; }

	/// <summary>
	/// An abstraction of the exception handeling and logger.
	/// </summary>
	[DisallowNull, NotNull]
	public IExceptionHandler ExceptionHandler { get; }

	/// <inheritdoc/>
	/// <exception cref="ArgumentNullException"> Thrown if <paramref name="cultureManager"/>, <paramref name="exceptionHandler"/>, or <paramref name="navigationService"/> are null. </exception>
	protected ReactivePageViewModel(
		[DisallowNull] IExceptionHandler exceptionHandler,
		[DisallowNull] Core.FE.Managers.Abstractions.Interfaces.ICultureManager cultureManager,
		[DisallowNull]INavigationService navigationService)
	{
		ExceptionHandler = exceptionHandler ?? throw new ArgumentNullException(nameof(exceptionHandler));
		CultureManager = cultureManager ?? throw new ArgumentNullException(nameof(cultureManager));
		NavigationService = navigationService
			?? throw new ArgumentNullException(nameof(navigationService));

		Exceptions.Subscribe(exceptionHandler.Handle).DisposeWith(Disposal);

		ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

		SetIsBusyFromIsNoCommandsExecutingObservable(NoCommandsIsExecuting);
	}

	///<inheritdoc/>
	~ReactivePageViewModel() => Dispose(false);

	/// <summary>
	/// Set boolean property helper to indicate that some function is executing.
	/// </summary>
	[MemberNotNull(nameof(_isBusyOaph))]
	protected void SetIsBusyFromIsNoCommandsExecutingObservable(
		[DisallowNull] IObservable<bool> noCommandsExecutingObservable)
	{
		var o = noCommandsExecutingObservable
			.Select(isNoBodyExecuting => !isNoBodyExecuting);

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
	///     Use this method to add <see cref="IReactiveCommand" />
	///     instances to the list of those which are prevented
	///     from executing concurrently with one another.
	///     You should only do this for:
	///     <see cref="IReactiveCommand" />
	///     instances which are
	///     likely to modify the state of the program
	///     during execution.
	/// </summary>
	/// <param name="commands">
	///     The commands with which to
	///     control concurrent exeuction.
	/// </param>
	protected void RegisterNonParallelCommands(
		[DisallowNull] params IReactiveCommand[] commands)
		=> commands
			.Select(isCommandExecutingStatus => isCommandExecutingStatus.IsExecuting)
			.CombineLatest()
			.Select(changed => changed.Count(isExecuting => isExecuting))
			.Subscribe(_numberOfCommandsExecuting)
			.DisposeWith(Disposal);

	/// <inheritdoc/>
	protected override void ReleaseManagedResources()
	{
		_numberOfCommandsExecuting.Dispose();

		base.ReleaseManagedResources();
	}

	///<inheritdoc/>
	public virtual void Initialize([DisallowNull] INavigationParameters parameters)
	{}

	/// <summary>
	/// The navigation service used by this ViewModel.
	/// </summary>
	[DisallowNull, NotNull]
	public INavigationService NavigationService { get; }

	INavigationService INavigationServiceHolder.NavigationService { [return: NotNull] get => NavigationService; }

	[MaybeNull, AllowNull]
	public string Title { [return: MaybeNull] get => _title; [param: AllowNull] set => this.RaiseAndSetIfChanged(ref _title, value); }

	/// <summary>
	/// Gets an IObservable which is true
	/// when no command is executing on
	/// this ViewModel.
	/// </summary>
	[DisallowNull, NotNull]
	public IObservable<bool> NoCommandsIsExecuting => _noCommandsIsExecuting
		?? (_noCommandsIsExecuting = _numberOfCommandsExecuting
			.Select(static x => x < 1)
			.DistinctUntilChanged());

	/// <summary>
	/// The subject representing a stream of Errors from commands or AOPHs in this ViewModel.
	/// </summary>
	[DisallowNull, NotNull]
	public Subject<Exception> Exceptions { get; } = new();

	/// <summary>
	/// Gets the AOPH prop. which allows two-way binding to an indicator or other UI element
	/// that expects to show something while some value/function on this VM is busy.
	/// </summary>
	public bool IsBusy => _isBusyOaph.Value;
}
