// Stand-in for Xamarin.Forms: pages, INavigation and the page stacks (NavigationPage, TabbedPage, FlyoutPage); alerts go to standard output
// and take the answers the host gives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    /// <summary>An element's navigation: hands every call to <see cref="Inner"/>, or keeps its own stacks when it has none.</summary>
    public class NavigationProxy : INavigation
    {
        readonly List<Page> _pushStack = new List<Page>();
        readonly List<Page> _modalStack = new List<Page>();

        public INavigation Inner { get; set; }

        public IReadOnlyList<Page> NavigationStack => GetNavigationStack();
        public IReadOnlyList<Page> ModalStack => GetModalStack();

        protected virtual IReadOnlyList<Page> GetNavigationStack() => Inner?.NavigationStack ?? _pushStack.ToArray();
        protected virtual IReadOnlyList<Page> GetModalStack() => Inner?.ModalStack ?? _modalStack.ToArray();

        public void InsertPageBefore(Page page, Page before) => OnInsertPageBefore(page, before);
        public Task<Page> PopAsync() => OnPopAsync(true);
        public Task<Page> PopAsync(bool animated) => OnPopAsync(animated);
        public Task<Page> PopModalAsync() => OnPopModal(true);
        public Task<Page> PopModalAsync(bool animated) => OnPopModal(animated);
        public Task PopToRootAsync() => OnPopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => OnPopToRootAsync(animated);
        public Task PushAsync(Page page) => OnPushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => OnPushAsync(page, animated);
        public Task PushModalAsync(Page page) => OnPushModal(page, true);
        public Task PushModalAsync(Page page, bool animated) => OnPushModal(page, animated);
        public void RemovePage(Page page) => OnRemovePage(page);

        protected virtual void OnInsertPageBefore(Page page, Page before)
        {
            if (Inner != null)
            {
                Inner.InsertPageBefore(page, before);
                return;
            }
            var index = _pushStack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be in the pushed stack of the current context");
            _pushStack.Insert(index, page);
        }

        protected virtual Task<Page> OnPopAsync(bool animated)
        {
            if (Inner != null)
                return Inner.PopAsync(animated);
            var page = _pushStack.LastOrDefault();
            if (page != null)
                _pushStack.RemoveAt(_pushStack.Count - 1);
            return Task.FromResult(page);
        }

        protected virtual Task<Page> OnPopModal(bool animated)
        {
            if (Inner != null)
                return Inner.PopModalAsync(animated);
            var page = _modalStack.LastOrDefault();
            if (page != null)
                _modalStack.RemoveAt(_modalStack.Count - 1);
            return Task.FromResult(page);
        }

        protected virtual Task OnPopToRootAsync(bool animated)
        {
            if (Inner != null)
                return Inner.PopToRootAsync(animated);
            if (_pushStack.Count > 1)
                _pushStack.RemoveRange(1, _pushStack.Count - 1);
            return Task.CompletedTask;
        }

        protected virtual Task OnPushAsync(Page page, bool animated)
        {
            if (Inner != null)
                return Inner.PushAsync(page, animated);
            _pushStack.Add(page);
            return Task.CompletedTask;
        }

        protected virtual Task OnPushModal(Page modal, bool animated)
        {
            if (Inner != null)
                return Inner.PushModalAsync(modal, animated);
            _modalStack.Add(modal);
            return Task.CompletedTask;
        }

        protected virtual void OnRemovePage(Page page)
        {
            if (Inner != null)
                Inner.RemovePage(page);
            else
                _pushStack.Remove(page);
        }
    }

    public interface IPageContainer<out T> where T : Page
    {
        T CurrentPage { get; }
    }

    public class ToolbarItem : MenuItem
    {
        public int Priority { get; set; }
        public ToolbarItemOrder Order { get; set; }
    }

    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public class MenuItem : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(MenuItem));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem));

        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get; set; }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ImageSource IconImageSource { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event EventHandler Clicked;

        public void Activate()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();

        /// <summary>True between <see cref="SendAppearing"/> and <see cref="SendDisappearing"/>.</summary>
        public bool HasAppeared { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        /// <summary>
        /// Empty here, so no child is placed. In Xamarin.Forms, Page.LayoutChildren lays out each
        /// child inside the given area.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        internal virtual void CheckBeforeAppearing() { }

        /// <summary>What the renderer does when the page comes on screen: OnAppearing, Appearing, then the shown child page.</summary>
        public void SendAppearing()
        {
            if (HasAppeared)
                return;
            CheckBeforeAppearing();
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            (this as IPageContainer<Page>)?.CurrentPage?.SendAppearing();
            Application.Current?.OnPageAppearing(this);
        }

        /// <summary>What the renderer does when the page leaves the screen: the shown child page first, then OnDisappearing, Disappearing.</summary>
        public void SendDisappearing()
        {
            if (!HasAppeared)
                return;
            HasAppeared = false;
            (this as IPageContainer<Page>)?.CurrentPage?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            Application.Current?.OnPageDisappearing(this);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// Only raises LayoutChanged here, and nothing is measured or laid out. Xamarin.Forms
        /// reruns the page's layout pass on ForceLayout.
        /// </summary>
        public void ForceLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The returned task is already complete once the line is written. In Xamarin.Forms it
        /// completes only when the person dismisses the dialog.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            WriteAlert(title, message, new[] { cancel }, cancel);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns without waiting. Each call with both buttons uses up one queued answer, and when
        /// the queue is empty the answer is false (cancel). Xamarin.Forms instead shows a dialog
        /// and completes with the button tapped.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var accepted = AlertAnswers.TryDequeue(out var answer) && answer;
            WriteAlert(title, message, new[] { accept, cancel }, accepted ? accept : cancel);
            return Task.FromResult(accepted);
        }

        /// <summary>
        /// flowDirection is ignored here. Xamarin.Forms lays out the alert in that direction.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel, FlowDirection flowDirection)
            => DisplayAlert(title, message, accept, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => DisplayActionSheet(title, cancel, destruction, FlowDirection.MatchParent, buttons);

        /// <summary>
        /// The result is always the cancel text, which may be null, never the destruction or
        /// another button, and flowDirection is ignored. In Xamarin.Forms the result is the text of
        /// the button the person taps.
        /// </summary>
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, FlowDirection flowDirection, params string[] buttons)
        {
            var all = new[] { destruction }.Concat(buttons ?? new string[0]).Concat(new[] { cancel }).Where(b => b != null).ToArray();
            WriteAlert(title, null, all, cancel);
            return Task.FromResult(cancel);
        }

        /// <summary>
        /// Always gives null, as if cancelled, and placeholder, maxLength, keyboard and
        /// initialValue are ignored. Xamarin.Forms shows an entry and returns the typed text, or
        /// null on cancel.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = default, string initialValue = "")
        {
            WriteAlert(title, message, new[] { accept, cancel }, cancel);
            return Task.FromResult<string>(null);
        }

        static readonly ConcurrentQueue<bool> AlertAnswers = new ConcurrentQueue<bool>();

        /// <summary>
        /// Not a Xamarin.Forms API: the host's person answers the next alert that asks (accept and cancel buttons), accept
        /// (<see langword="true"/>) or cancel; answers are taken in the order given. With none given, the alert is cancelled.
        /// </summary>
        public static void AnswerNextAlert(bool accept) => AlertAnswers.Enqueue(accept);

        /// <summary>An alert is written to standard output with its answer: the one given, else the cancel button (dismissed).</summary>
        static void WriteAlert(string title, string message, string[] buttons, string answer)
            => Console.WriteLine($"[alert] {title} | {message} | buttons: {string.Join(", ", buttons.Where(b => b != null))} -> {answer ?? "(dismissed)"}");
    }

    public class TemplatedPage : Page
    {
        public ControlTemplate ControlTemplate { get; set; }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null, BindingMode.OneWay, null, ContentView.ContentChanged);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) => Page = page;
        public Page Page { get; }
    }

    public class NavigationPage : Page, IPageContainer<Page>
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty IconColorProperty = BindableProperty.CreateAttached("IconColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty CurrentPageProperty = BindableProperty.Create(nameof(CurrentPage), typeof(Page), typeof(NavigationPage));
        public static readonly BindableProperty RootPageProperty = BindableProperty.Create(nameof(RootPage), typeof(Page), typeof(NavigationPage));

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() => NavigationProxy = new NavigationImpl(this);

        public NavigationPage(Page root) : this() => PushPage(root);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => (Page)GetValue(CurrentPageProperty);
        public Page RootPage => (Page)GetValue(RootPageProperty);
        public IEnumerable<Page> Pages => _stack.ToArray();
        public int StackDepth => _stack.Count;

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// animated is ignored and the task is complete on return. In Xamarin.Forms the push task
        /// completes after the platform transition.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var previous = CurrentPage;
            PushPage(page);
            if (HasAppeared)
            {
                previous?.SendDisappearing();
                page.SendAppearing();
            }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            RemoveFromStack(page, true);
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.CompletedTask;
            var top = CurrentPage;
            foreach (var page in _stack.Skip(1).Reverse().ToArray())
                RemoveFromStack(page, false);
            if (HasAppeared)
            {
                top.SendDisappearing();
                CurrentPage?.SendAppearing();
            }
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(CurrentPage));
            return Task.CompletedTask;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
                return true;
            if (_stack.Count <= 1)
                return false;
            PopAsync();
            return true;
        }

        void PushPage(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("Page must not already have a parent.");
            _stack.Add(page);
            AddLogicalChild(page);
            UpdateCurrent();
        }

        void InsertBefore(Page page, Page before)
        {
            var index = _stack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            _stack.Insert(index, page);
            AddLogicalChild(page);
            UpdateCurrent();
        }

        void RemoveFromStack(Page page, bool notify)
        {
            if (ReferenceEquals(page, RootPage) && _stack.Count == 1)
                throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (!_stack.Remove(page))
                throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            var wasCurrent = ReferenceEquals(page, CurrentPage);
            RemoveLogicalChild(page);
            UpdateCurrent();
            if (notify && wasCurrent && HasAppeared)
            {
                page.SendDisappearing();
                CurrentPage?.SendAppearing();
            }
        }

        void UpdateCurrent()
        {
            SetValue(RootPageProperty, _stack.FirstOrDefault());
            SetValue(CurrentPageProperty, _stack.LastOrDefault());
        }

        sealed class NavigationImpl : NavigationProxy
        {
            readonly NavigationPage _owner;

            public NavigationImpl(NavigationPage owner) => _owner = owner;

            protected override IReadOnlyList<Page> GetNavigationStack() => _owner._stack.ToArray();
            protected override void OnInsertPageBefore(Page page, Page before) => _owner.InsertBefore(page, before);
            protected override Task<Page> OnPopAsync(bool animated) => _owner.PopAsync(animated);
            protected override Task OnPopToRootAsync(bool animated) => _owner.PopToRootAsync(animated);
            protected override Task OnPushAsync(Page page, bool animated) => _owner.PushAsync(page, animated);
            protected override void OnRemovePage(Page page) => _owner.RemoveFromStack(page, true);
        }
    }

    public abstract class MultiPage<T> : Page, IPageContainer<T> where T : Page
    {
        T _current;

        protected MultiPage() => Children = new ElementCollection<T>(this, OnChildPageAdded, OnChildPageRemoved);

        public IList<T> Children { get; }
        /// <summary>
        /// These three only store their values here, so no child page is built from the items. In
        /// Xamarin.Forms, MultiPage creates Children from ItemsSource with ItemTemplate and keeps
        /// SelectedItem in step with CurrentPage.
        /// </summary>
        public System.Collections.IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public object SelectedItem { get; set; }

        public T CurrentPage
        {
            get => _current;
            set
            {
                if (ReferenceEquals(_current, value))
                    return;
                OnPropertyChanging();
                var previous = _current;
                _current = value;
                if (HasAppeared)
                {
                    previous?.SendDisappearing();
                    value?.SendAppearing();
                }
                OnPropertyChanged();
                OnCurrentPageChanged();
            }
        }

        public event EventHandler CurrentPageChanged;

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

        void OnChildPageAdded(T page)
        {
            if (CurrentPage == null)
                CurrentPage = page;
        }

        void OnChildPageRemoved(T page)
        {
            if (ReferenceEquals(CurrentPage, page))
                CurrentPage = Children.FirstOrDefault();
        }
    }

    [ContentProperty(nameof(Children))]
    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }
    }

    public enum FlyoutLayoutBehavior { Default, SplitOnLandscape, Split, Popover, SplitOnPortrait }

    public class FlyoutPage : Page, IPageContainer<Page>
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false, BindingMode.OneWay, null, OnIsPresentedChanged);
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create(nameof(IsGestureEnabled), typeof(bool), typeof(FlyoutPage), true);
        public static readonly BindableProperty FlyoutLayoutBehaviorProperty = BindableProperty.Create(nameof(FlyoutLayoutBehavior), typeof(FlyoutLayoutBehavior), typeof(FlyoutPage), FlyoutLayoutBehavior.Default);

        Page _flyout;
        Page _detail;

        public Page Flyout
        {
            get => _flyout;
            set => SetPart(ref _flyout, value, "Flyout", false);
        }

        public Page Detail
        {
            get => _detail;
            set => SetPart(ref _detail, value, "Detail", true);
        }

        Page IPageContainer<Page>.CurrentPage => Detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public FlyoutLayoutBehavior FlyoutLayoutBehavior { get => (FlyoutLayoutBehavior)GetValue(FlyoutLayoutBehaviorProperty); set => SetValue(FlyoutLayoutBehaviorProperty, value); }
        public virtual bool CanChangeIsPresented { get; set; } = true;
        /// <summary>
        /// Fixed at false here, as on a phone. In Xamarin.Forms the value depends on the device
        /// idiom, the orientation and FlyoutLayoutBehavior.
        /// </summary>
        public virtual bool ShouldShowSplitMode => false;

        public event EventHandler IsPresentedChanged;

        internal override void CheckBeforeAppearing()
        {
            if (Flyout == null || Detail == null)
                throw new InvalidOperationException("Flyout and Detail must be set before using a FlyoutPage");
        }

        void SetPart(ref Page field, Page value, string name, bool shown)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (ReferenceEquals(field, value))
                return;
            if (value.Parent != null && !ReferenceEquals(value.Parent, this))
                throw new InvalidOperationException($"{name} must not already have a parent.");
            var previous = field;
            OnPropertyChanging(name);
            RemoveLogicalChild(previous);
            field = value;
            AddLogicalChild(value);
            if (shown && HasAppeared)
            {
                previous?.SendDisappearing();
                value.SendAppearing();
            }
            OnPropertyChanged(name);
        }

        static void OnIsPresentedChanged(BindableObject bindable, object oldValue, object newValue)
            => ((FlyoutPage)bindable).IsPresentedChanged?.Invoke(bindable, EventArgs.Empty);
    }

    [Obsolete("MasterDetailPage is obsolete as of version 5.0.0. Please use FlyoutPage instead.")]
    public class MasterDetailPage : FlyoutPage
    {
        public Page Master { get => Flyout; set => Flyout = value; }
    }

    public class CarouselPage : MultiPage<ContentPage> { }
}
