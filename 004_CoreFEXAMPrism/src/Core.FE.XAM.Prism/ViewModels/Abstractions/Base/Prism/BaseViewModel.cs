/*
 * Carries the dispose pattern for Prism view models through virtual release hooks. Dispose and the
 * finalizer both go through Dispose(bool), which releases unmanaged resources every time and
 * managed ones only when disposing is true. DisposeAsync releases unmanaged resources, then awaits
 * the async managed hook. Destroy is a separate empty hook.
 */
using Prism.Mvvm;

namespace Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Prism;

///<inheritdoc cref="BindableBase" />
public abstract class BaseViewModel : BindableBase, IDisposable, IAsyncDisposable, IDestructible
{
	///<inheritdoc/>
	~BaseViewModel() => Dispose(false);

	protected virtual void ReleaseUnmanagedResources()
	{}

	protected virtual void ReleaseManagedResources()
	{}

	///<inheritdoc/>
	protected virtual ValueTask ReleaseManagedResourcesAsync() => default;

	/// <summary>
	/// Actually performs resource disposal.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		this.ReleaseUnmanagedResources();
		
		// The finalizer passes false, so managed objects are left alone on that path.
		if (!disposing) return;

		this.ReleaseManagedResources();
	}

	/// <summary>
	/// Releases the managed.
	/// </summary>
	protected virtual ValueTask DisposeAsyncCore()
	{
		this.ReleaseUnmanagedResources();

		// The async path never calls ReleaseManagedResources, so cleanup placed only there is
		// skipped by DisposeAsync.
		return ReleaseManagedResourcesAsync();
	}

	///<inheritdoc/>
	public async ValueTask DisposeAsync()
	{
		await DisposeAsyncCore()
			.ConfigureAwait(false);

		// Without this the finalizer would later run Dispose(false) and release unmanaged
		// resources a second time.
		GC.SuppressFinalize(this);
	}

	///<inheritdoc/>
	public virtual void Destroy()
	{}

	///<inheritdoc/>
	public void Dispose()
	{
		Dispose(true);

		GC.SuppressFinalize(this);
	}
}
