namespace Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;

/// <summary>
/// Serves as a base class for both Page and Dialog ViewModels.
/// I do not suggest using this class directly.
/// </summary>
public abstract class BaseReactiveViewModel : ReactiveObject, IDestructible, IDisposable, IAsyncDisposable
{
	/// <summary>
	/// The composite disposable for use by child classes.
	/// </summary>
	[DisallowNull, NotNull]
	protected readonly CompositeDisposable Disposal = new();

	///<inheritdoc/>
	~BaseReactiveViewModel() => Dispose(false);

	protected virtual void ReleaseUnmanagedResources()
	{}

	protected virtual ValueTask ReleaseUnmanagedResourcesAsync() => default;

	protected virtual void ReleaseManagedResources() => Disposal.Dispose();

	protected virtual ValueTask ReleaseManagedResourcesAsync()
	{
		Disposal.Dispose();

		return default;
	}

	/// <summary>
	/// Actually performs resource disposal.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		this.ReleaseUnmanagedResources();

		if (!disposing) return;

		this.ReleaseManagedResources();
	}

	///<inheritdoc/>
	protected virtual async ValueTask DisposeAsyncCore()
	{
		await ReleaseUnmanagedResourcesAsync().ConfigureAwait(false);

		await ReleaseManagedResourcesAsync().ConfigureAwait(false);
	}

	///<inheritdoc/>
	public async ValueTask DisposeAsync()
	{
		await DisposeAsyncCore()
			.ConfigureAwait(false);

		Dispose(false);

		GC.SuppressFinalize(this);
	}

	///<inheritdoc/>
	public virtual void Destroy() => ReleaseManagedResources();

	///<inheritdoc/>
	public void Dispose()
	{
		Dispose(true);

		GC.SuppressFinalize(this);
	}
}
