/*
 * Base content page that makes a ReactiveUI view for a view model derived from
 * BaseReactiveViewModel and owns a CompositeDisposable of view bindings. Dispose, DisposeAsync,
 * the finalizer and Prism's Destroy all go through the overridable release hooks. The finalizer
 * runs only the unmanaged hook, while Dispose(true), DisposeAsyncCore and Destroy also dispose
 * ViewBindings. Subclasses add their subscriptions to ViewBindings and override the hooks to free
 * their own resources.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Core.FE.XAM.Prism.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI.XamForms;
using Xamarin.Forms;

namespace Core.FE.XAM.Prism.Pages.Reactive
{
    public abstract class ReactiveContentPage<TViewModel> : ReactiveUI.XamForms.ReactiveContentPage<TViewModel>, IDisposable, IAsyncDisposable, IObservableDisposer, IDestructible where TViewModel : BaseReactiveViewModel
    {
        /// <summary>
        /// Subscriptions held here end together when the page is disposed or destroyed; anything
        /// added after that is disposed at once by the already disposed CompositeDisposable.
        /// </summary>
        public CompositeDisposable ViewBindings { [return: NotNull] get; }

        protected ReactiveContentPage() => ViewBindings = new CompositeDisposable();

        ~ReactiveContentPage() => Dispose(false);

        protected virtual void ReleaseUnmanagedResources()
        {
        }

        protected virtual ValueTask ReleaseUnmanagedResourcesAsync() => default;

        protected virtual void ReleaseManagedResources() => ViewBindings.Dispose();

        protected virtual ValueTask ReleaseManagedResourcesAsync()
        {
            ViewBindings.Dispose();

            return default;
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();

            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            await ReleaseUnmanagedResourcesAsync()
                .ConfigureAwait(false);

            await ReleaseManagedResourcesAsync()
                .ConfigureAwait(false);
        }

        /// <inheritdoc>
        /// <cref>System.IAsyncDisposable.DisposeAsync</cref>
        /// </inheritdoc>
        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore()
                .ConfigureAwait(false);

            // Runs only the synchronous unmanaged hook after both async hooks have finished;
            // managed release is not repeated here.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes only the bindings and leaves the finalizer registered, so the unmanaged hook
        /// still runs when the page is collected.
        /// </summary>
        public virtual void Destroy() => ReleaseManagedResources();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
