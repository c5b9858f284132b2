// Stand-in for ReactiveUI.Events.XamForms: `.Events()` gives an observable per Xamarin.Forms event that the app uses.
using System;
using System.ComponentModel;
using System.Reactive.Linq;

namespace Xamarin.Forms
{
    public static class EventExtensions
    {
        public static VisualElementEvents Events(this VisualElement item) => new VisualElementEvents(item);

        public static CollectionViewEvents Events(this CollectionView item) => new CollectionViewEvents(item);
    }

    /// <summary>
    /// Only these seven VisualElement events are wrapped. Inherited Element events such as
    /// ChildAdded and ChildRemoved, which the package also exposes, have no observable here.
    /// </summary>
    public class VisualElementEvents
    {
        private readonly VisualElement _data;

        public VisualElementEvents(VisualElement data) => _data = data;

        public IObservable<EventArgs> BindingContextChanged => Observable.FromEventPattern<EventHandler, EventArgs>(h => _data.BindingContextChanged += h, h => _data.BindingContextChanged -= h).Select(x => x.EventArgs);
        public IObservable<PropertyChangedEventArgs> PropertyChanged => Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => _data.PropertyChanged += h, h => _data.PropertyChanged -= h).Select(x => x.EventArgs);
        public IObservable<FocusEventArgs> Focused => Observable.FromEventPattern<FocusEventArgs>(h => _data.Focused += h, h => _data.Focused -= h).Select(x => x.EventArgs);
        public IObservable<FocusEventArgs> Unfocused => Observable.FromEventPattern<FocusEventArgs>(h => _data.Unfocused += h, h => _data.Unfocused -= h).Select(x => x.EventArgs);
        public IObservable<VisualElement.FocusRequestArgs> FocusChangeRequested => Observable.FromEventPattern<VisualElement.FocusRequestArgs>(h => _data.FocusChangeRequested += h, h => _data.FocusChangeRequested -= h).Select(x => x.EventArgs);
        public IObservable<EventArgs> MeasureInvalidated => Observable.FromEventPattern<EventHandler, EventArgs>(h => _data.MeasureInvalidated += h, h => _data.MeasureInvalidated -= h).Select(x => x.EventArgs);
        public IObservable<EventArgs> SizeChanged => Observable.FromEventPattern<EventHandler, EventArgs>(h => _data.SizeChanged += h, h => _data.SizeChanged -= h).Select(x => x.EventArgs);
    }

    /// <summary>
    /// Of CollectionView's own events, only SelectionChanged and Scrolled are wrapped.
    /// RemainingItemsThresholdReached and ScrollToRequested are left out.
    /// </summary>
    public class CollectionViewEvents : VisualElementEvents
    {
        private readonly CollectionView _data;

        public CollectionViewEvents(CollectionView data) : base(data) => _data = data;

        public IObservable<SelectionChangedEventArgs> SelectionChanged => Observable.FromEventPattern<SelectionChangedEventArgs>(h => _data.SelectionChanged += h, h => _data.SelectionChanged -= h).Select(x => x.EventArgs);
        public IObservable<ItemsViewScrolledEventArgs> Scrolled => Observable.FromEventPattern<ItemsViewScrolledEventArgs>(h => _data.Scrolled += h, h => _data.Scrolled -= h).Select(x => x.EventArgs);
    }
}
