/*
 * Tabbed page base that exposes a typed ReactiveUI view model as a bindable property kept in step
 * with BindingContext, and owns a CompositeDisposable for view bindings. Setting ViewModel copies
 * it into BindingContext through the change callback, and a BindingContext change copies it back
 * through a cast, so either side can be set. Dispose, DisposeAsync, the finalizer and Prism's
 * Destroy each release a different subset of resources through the virtual hooks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Prism.Navigation;
using ReactiveUI;
using Xamarin.Forms;

using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;

namespace Core.FE.XAM.Prism.Pages.Reactive
{
    public abstract class ReactiveTabbedContentPage<TViewModel> : TabbedContentPage, IViewFor<TViewModel>, IViewFor, IActivatableView, IDestructible, IDisposable, IAsyncDisposable
        where TViewModel : BaseReactiveViewModel
    {
        #region  Constructor and Destructors

        [NotNull]
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
            nameof(ViewModel),
            typeof(TViewModel),
            typeof(ReactivePopUpPage<TViewModel>),
            null,
            BindingMode.OneWay,
            null,
            OnViewModelChanged);


        /// <summary>
        /// Subclasses add their ReactiveUI bindings here; disposing it ends all of them at once.
        /// </summary>
        [NotNull]
        protected readonly CompositeDisposable ViewBindings = new();


        protected ReactiveTabbedContentPage()
        {
        }


        ~ReactiveTabbedContentPage()
        {
            // The finalizer path releases only unmanaged resources, since managed objects such as
            // ViewBindings may already have been finalized.
            Dispose(false);
        }

        #endregion

        #region  Private Method

        private static void OnViewModelChanged(
            [DisallowNull] BindableObject? bindableObject,
            [AllowNull] object? oldValue,
            [AllowNull] object? newValue)
        {
            // Mirrors the new view model into BindingContext, which in turn triggers
            // OnBindingContextChanged.
            bindableObject!.BindingContext = newValue;
        }

        #endregion

        #region  Dispose Pattern

        protected virtual void ReleaseUnmanagedResources()
        {
        }

        protected virtual ValueTask ReleaseUnmanagedResourcesAsync()
        {
            return default;
        }

        protected virtual void ReleaseManagedResources()
        {
            ViewBindings.Dispose();
        }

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
            await ReleaseUnmanagedResourcesAsync().ConfigureAwait(false);

            await ReleaseManagedResourcesAsync().ConfigureAwait(false);
        }

        #endregion

        #region  Override Method

        protected override void OnBindingContextChanged()
        {
            // A BindingContext that is not a TViewModel sets ViewModel to null through the as
            // cast.
            ViewModel = BindingContext as TViewModel;

            base.OnBindingContextChanged();
        }

        #endregion

        #region  IAsyncDisposable

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);

            // After the async core has released both kinds of resources, Dispose(false) also runs
            // the synchronous unmanaged hook, so on this path both the async and the synchronous
            // unmanaged hooks run.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region  IDestructible

        public void Destroy()
        {
            // Prism's teardown releases only managed resources and leaves the finalizer
            // registered, so the finalizer can still run the unmanaged hook later.
            ReleaseManagedResources();
        }

        #endregion

        #region  IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Regular Method
        object IViewFor.ViewModel
        {
            [return: MaybeNull]
            get => ViewModel;
            [param: AllowNull]
            set => ViewModel = (TViewModel)value;
        }


        public TViewModel ViewModel
        {
            [return: MaybeNull]
            get => (TViewModel)GetValue(ViewModelProperty);
            [param: AllowNull]
            set => SetValue(ViewModelProperty, value);
        }
        #endregion
    }
}
