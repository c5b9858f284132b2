// Stand-in for Xamarin.Forms: Application (Current, MainPage, Resources, lifecycle, modal stack) and ResourceDictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;

namespace Xamarin.Forms
{
    public enum OSAppTheme { Unspecified, Light, Dark }

    public class Application : Element, IResourcesProvider
    {
        static Application _current;
        ResourceDictionary _resources;
        Page _mainPage;

        public Application()
        {
            NavigationProxy = new ApplicationNavigation(this);
            Current = this;
        }

        public static Application Current
        {
            get => _current;
            set => _current = value;
        }

        /// <summary>The navigation that holds the modal stack; the main page's navigation hands modal calls to it.</summary>
        public NavigationProxy NavigationProxy { get; }

        /// <summary>True after <see cref="SendStart"/>: the main page is on screen and pages appear and disappear as they change.</summary>
        public bool IsStarted { get; private set; }

        public OSAppTheme UserAppTheme { get; set; }
        /// <summary>
        /// Falls back to Light when no user theme is set, where Xamarin.Forms falls back to the
        /// theme the operating system reports.
        /// </summary>
        public OSAppTheme RequestedTheme => UserAppTheme == OSAppTheme.Unspecified ? OSAppTheme.Light : UserAppTheme;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (ReferenceEquals(_mainPage, value))
                    return;
                OnPropertyChanging();
                var old = _mainPage;
                if (old != null)
                {
                    if (IsStarted)
                        old.SendDisappearing();
                    RemoveLogicalChild(old);
                }
                _mainPage = value;
                if (value != null)
                {
                    AddLogicalChild(value);
                    value.NavigationProxy.Inner = NavigationProxy;
                    if (IsStarted)
                        value.SendAppearing();
                }
                OnPropertyChanged();
            }
        }

        public bool IsResourcesCreated => _resources != null;

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set
            {
                OnPropertyChanging();
                _resources = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<Page> PageAppearing;
        public event EventHandler<Page> PageDisappearing;
        public event EventHandler<ModalPushingEventArgs> ModalPushing;
        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppingEventArgs> ModalPopping;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        /// <summary>The host starts the application: OnStart runs and the main page appears.</summary>
        public void SendStart()
        {
            OnStart();
            IsStarted = true;
            MainPage?.SendAppearing();
        }

        public void SendSleep() => OnSleep();

        public Task SendSleepAsync()
        {
            OnSleep();
            return Task.CompletedTask;
        }

        public void SendResume() => OnResume();

        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);

        /// <summary>
        /// Does nothing in this stub, where Xamarin.Forms asks the platform to close the
        /// application.
        /// </summary>
        public void Quit() { }

        internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);
        internal void OnPageDisappearing(Page page) => PageDisappearing?.Invoke(this, page);

        sealed class ApplicationNavigation : NavigationProxy
        {
            readonly Application _owner;
            readonly List<Page> _modals = new List<Page>();

            public ApplicationNavigation(Application owner) => _owner = owner;

            Page Top => _modals.Count > 0 ? _modals[_modals.Count - 1] : _owner.MainPage;

            protected override IReadOnlyList<Page> GetNavigationStack() => Top == null ? new Page[0] : new[] { Top };
            protected override IReadOnlyList<Page> GetModalStack() => _modals.ToArray();

            protected override Task OnPushAsync(Page page, bool animated)
                => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            protected override Task<Page> OnPopAsync(bool animated)
                => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");

            protected override Task OnPopToRootAsync(bool animated)
                => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");

            protected override Task OnPushModal(Page modal, bool animated)
            {
                _owner.ModalPushing?.Invoke(_owner, new ModalPushingEventArgs(modal));
                var previous = Top;
                _modals.Add(modal);
                modal.NavigationProxy.Inner = this;
                if (_owner.IsStarted)
                {
                    previous?.SendDisappearing();
                    modal.SendAppearing();
                }
                _owner.ModalPushed?.Invoke(_owner, new ModalPushedEventArgs(modal));
                return Task.CompletedTask;
            }

            protected override Task<Page> OnPopModal(bool animated)
            {
                if (_modals.Count == 0)
                    throw new InvalidOperationException("PopModalAsync failed because the modal stack is empty.");
                var modal = _modals[_modals.Count - 1];
                var popping = new ModalPoppingEventArgs(modal);
                _owner.ModalPopping?.Invoke(_owner, popping);
                if (popping.Cancel)
                    return Task.FromResult<Page>(null);
                _modals.RemoveAt(_modals.Count - 1);
                if (_owner.IsStarted)
                {
                    modal.SendDisappearing();
                    Top?.SendAppearing();
                }
                _owner.ModalPopped?.Invoke(_owner, new ModalPoppedEventArgs(modal));
                return Task.FromResult(modal);
            }
        }
    }

    public class ModalEventArgs : EventArgs
    {
        protected ModalEventArgs(Page modal) => Modal = modal;
        public Page Modal { get; }
    }

    public sealed class ModalPushingEventArgs : ModalEventArgs { public ModalPushingEventArgs(Page modal) : base(modal) { } }
    public sealed class ModalPushedEventArgs : ModalEventArgs { public ModalPushedEventArgs(Page modal) : base(modal) { } }
    public sealed class ModalPoppedEventArgs : ModalEventArgs { public ModalPoppedEventArgs(Page modal) : base(modal) { } }

    public sealed class ModalPoppingEventArgs : ModalEventArgs
    {
        public ModalPoppingEventArgs(Page modal) : base(modal) { }
        public bool Cancel { get; set; }
    }

    public interface IResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        bool TryGetValue(string key, out object value);
    }

    public class ResourceDictionary : IResourceDictionary, IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        ResourceDictionary _mergedInstance;
        Uri _source;

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new ObservableCollection<ResourceDictionary>();

        /// <summary>Set from XAML only (the loader calls <see cref="SetAndLoadSource"/>), as in Xamarin.Forms.</summary>
        public Uri Source
        {
            get => _source;
            set => throw new InvalidOperationException("Source can only be set from XAML.");
        }

        public void SetAndLoadSource(Uri value, string resourcePath, Assembly assembly, IXmlLineInfo lineInfo)
        {
            _source = value;
            _mergedInstance = Xaml.XamlLoader.LoadResourceDictionary(resourcePath, assembly, lineInfo);
        }

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                    return value;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set => _inner[key] = value;
        }

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value))
                return true;
            if (_mergedInstance != null && _mergedInstance.TryGetValue(key, out value))
                return true;
            foreach (var merged in MergedDictionaries.Reverse())
                if (merged != null && merged.TryGetValue(key, out value))
                    return true;
            value = null;
            return false;
        }

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key))
                throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
        }

        /// <summary>
        /// Overwrites any entry under the target type's full name and ignores Style.Class, unlike
        /// Xamarin.Forms, which adds through Add(key, value), throws on a duplicate key and keeps
        /// class styles apart.
        /// </summary>
        public void Add(Style style) => _inner[style.TargetType.FullName] = style;

        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public bool IsReadOnly => false;
        public bool ContainsKey(string key) => _inner.ContainsKey(key);
        public bool Remove(string key) => _inner.Remove(key);
        public void Clear() => _inner.Clear();
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
