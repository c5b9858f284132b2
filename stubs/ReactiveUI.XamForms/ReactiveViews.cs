// Stand-in for ReactiveUI.XamForms: reactive pages and views whose ViewModel is kept in step with BindingContext,
// the activation fetcher that makes WhenActivated follow Appearing/Disappearing (pages) and IsVisible (views), and the
// stand-in's registrations (the fetcher, the main-thread scheduler on Xamarin.Forms' main thread).
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ReactiveUI.XamForms
{
    internal static class ViewModelSync
    {
        public static BindableProperty Create<TView, TViewModel>() =>
            BindableProperty.Create("ViewModel", typeof(TViewModel), typeof(TView), null, BindingMode.OneWay, null,
                (bindable, oldValue, newValue) => bindable.BindingContext = newValue);
    }

    public class ReactiveContentPage<TViewModel> : ContentPage, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = ViewModelSync.Create<ReactiveContentPage<TViewModel>, TViewModel>();

        public TViewModel ViewModel { get => (TViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as TViewModel;
        }
    }

    public class ReactiveContentView<TViewModel> : ContentView, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = ViewModelSync.Create<ReactiveContentView<TViewModel>, TViewModel>();

        public TViewModel ViewModel { get => (TViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as TViewModel;
        }
    }

    public class ReactiveFlyoutPage<TViewModel> : FlyoutPage, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = ViewModelSync.Create<ReactiveFlyoutPage<TViewModel>, TViewModel>();

        public TViewModel ViewModel { get => (TViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as TViewModel;
        }
    }

    /// <summary>Pages are active between Appearing and Disappearing; other views while they are visible.</summary>
    public sealed class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(VisualElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            switch (view)
            {
                case Page page:
                    return Observable.Merge(
                            Observable.FromEventPattern(h => page.Appearing += h, h => page.Appearing -= h).Select(_ => true),
                            Observable.FromEventPattern(h => page.Disappearing += h, h => page.Disappearing -= h).Select(_ => false))
                        .StartWith(page.HasAppeared)
                        .DistinctUntilChanged();
                case VisualElement element:
                    return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => element.PropertyChanged += h, h => element.PropertyChanged -= h)
                        .Where(e => e.EventArgs.PropertyName == nameof(VisualElement.IsVisible))
                        .Select(_ => element.IsVisible)
                        .StartWith(element.IsVisible)
                        .DistinctUntilChanged();
                default:
                    return Observable.Return(false);
            }
        }
    }

    internal static class StandInRegistrations
    {
        /// <summary>
        /// The stand-in registers itself when loaded: the activation fetcher and, outside a unit-test runner, the main-thread
        /// scheduler on Xamarin.Forms' main thread (the current thread until Forms.Init). Not named Registrations: ReactiveUI
        /// looks that type up by name and takes it only as its own internal IWantsToRegisterStuff, which a stand-in cannot implement.
        /// </summary>
        [ModuleInitializer]
        internal static void Register()
        {
            Locator.CurrentMutable.Register(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            if (!ModeDetector.InUnitTestRunner())
                RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => new XamarinDispatcherScheduler());
        }
    }

    /// <summary>
    /// Queues the work on the main thread of the platform that Forms.Init gave Xamarin.Forms (once its due time has passed);
    /// made before Forms.Init, it throws InvalidOperationException.
    /// </summary>
    internal sealed class XamarinDispatcherScheduler : LocalScheduler
    {
        readonly IPlatformServices _platformServices = Device.PlatformServices;

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            if (dueTime > TimeSpan.Zero)
                return DefaultScheduler.Instance.Schedule(state, dueTime, (_, dueState) => Schedule(dueState, action));
            var work = new SingleAssignmentDisposable();
            _platformServices.BeginInvokeOnMainThread(() =>
            {
                if (!work.IsDisposed)
                    work.Disposable = action(this, state);
            });
            return work;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
