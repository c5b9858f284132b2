/*
 * Popup page made to act as a ReactiveUI view for a BaseReactiveViewModel subtype, keeping the
 * ViewModel bindable property and BindingContext on the same object in both directions. Setting
 * ViewModel copies it into BindingContext through OnViewModelChanged, and a BindingContext change
 * copies it back as TViewModel. The reference check and the bindable property's change detection
 * stop the two from feeding each other endlessly. Disposal follows the same hook pattern as the
 * reactive content page: the finalizer runs only the unmanaged hook, and Dispose(true),
 * DisposeAsyncCore and Destroy also dispose ViewBindings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Core.FE.XAM.Prism.Pages.Reactive
{
    public class ReactivePopUpPage<TViewModel> : PopupPage, IViewFor<TViewModel>, IDestructible, IDisposable, IAsyncDisposable where TViewModel : BaseReactiveViewModel
    {
        /// <summary>
        /// OnViewModelChanged is the changed callback, so every new value, null included, is pushed
        /// into BindingContext unless BindingContext already holds that object.
        /// </summary>
        [NotNull]
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(TViewModel), typeof(ReactivePopUpPage<TViewModel>), default(TViewModel), BindingMode.OneWay, null, OnViewModelChanged);

        /// <summary>
        ///     Provides access to the disposables that should be disposed when this page is destroyed.
        /// </summary>
        [NotNull]
        protected readonly CompositeDisposable ViewBindings = new CompositeDisposable();

        public TViewModel ViewModel
        {
            [return: MaybeNull] get => (TViewModel)GetValue(ViewModelProperty);
            [param: AllowNull] set => SetValue(ViewModelProperty, value);
        }

        public ReactivePopUpPage()
        {
        }

        ~ReactivePopUpPage() => Dispose(false);

        private static void OnViewModelChanged([DisallowNull] BindableObject bindableObject, [AllowNull] object oldValue, [AllowNull] object newValue)
        {
            // Skipping the assignment when the reference is unchanged stops
            // OnBindingContextChanged from running again for a value that came from BindingContext
            // itself.
            if (!ReferenceEquals(bindableObject.BindingContext, newValue))
            {
                bindableObject.BindingContext = newValue;
            }
        }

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

        protected override void OnBindingContextChanged()
        {
            // A context that is not a TViewModel sets ViewModel to null; if ViewModel held a value
            // before, OnViewModelChanged then clears BindingContext as well, but if ViewModel was
            // already null the foreign context stays.
            ViewModel = BindingContext as TViewModel;

            base.OnBindingContextChanged();
        }

        /// <inheritdoc>
        /// <cref>System.IAsyncDisposable.DisposeAsync</cref>
        /// </inheritdoc>
        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore()
                .ConfigureAwait(false);

            // Only the synchronous unmanaged hook runs here, after the async hooks; managed
            // release is not repeated.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Prism calls this when the page leaves navigation; only the bindings are disposed and the
        /// finalizer stays registered.
        /// </summary>
        public virtual void Destroy() => ReleaseManagedResources();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        object IViewFor.ViewModel
        {
            [return: MaybeNull] get => ViewModel;
            // Null passes through, but a value that is not a TViewModel throws
            // InvalidCastException from the cast.
            [param: AllowNull] set => ViewModel = (TViewModel)value;
        }
    }
}
