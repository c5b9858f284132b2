// Stand-in for Rg.Plugins.Popup: PopupPage with its animation hooks, IPopupNavigation and a real popup stack.
// Nothing is drawn: a pushed popup runs its hooks and appears over the page below, which stays on screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations.Base
{
    public abstract class BaseAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : Base.BaseAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty BackgroundInputTransparentProperty = BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);

        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
        public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }
        public Animations.Base.BaseAnimation Animation { get; set; }

        public event EventHandler BackgroundClicked;

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }
        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;

        /// <summary>Whether a tap on the background closes the popup.</summary>
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>What a tap outside the popup does: the hook decides whether the popup is removed from the stack.</summary>
        public async Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked())
                await Services.PopupNavigation.Instance.RemovePageAsync(this).ConfigureAwait(true);
        }

        internal async Task Appear()
        {
            OnAppearingAnimationBegin();
            await OnAppearingAnimationBeginAsync().ConfigureAwait(true);
            SendAppearing();
            OnAppearingAnimationEnd();
            await OnAppearingAnimationEndAsync().ConfigureAwait(true);
        }

        internal async Task Disappear()
        {
            OnDisappearingAnimationBegin();
            await OnDisappearingAnimationBeginAsync().ConfigureAwait(true);
            SendDisappearing();
            OnDisappearingAnimationEnd();
            await OnDisappearingAnimationEndAsync().ConfigureAwait(true);
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        /// <summary>The application's one popup stack.</summary>
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        private sealed class PopupNavigationImpl : IPopupNavigation
        {
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get
                {
                    lock (_stack)
                        return _stack.ToArray();
                }
            }

            /// <summary>
            /// The animate argument is ignored in this stub, which draws nothing and writes a line
            /// to standard output, unlike the plugin, which animates the popup on screen.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (_stack)
                {
                    if (_stack.Contains(page))
                        throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                    _stack.Add(page);
                }
                Console.WriteLine($"[popup] push {page.GetType().Name}");
                return page.Appear();
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage page;
                lock (_stack)
                {
                    if (_stack.Count == 0)
                        throw new IndexOutOfRangeException("No Page in PopupStack");
                    page = _stack[_stack.Count - 1];
                }
                return RemovePageAsync(page, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                foreach (var page in PopupStack)
                    await RemovePageAsync(page, animate).ConfigureAwait(true);
            }

            /// <summary>
            /// The animate argument is ignored in this stub, which draws nothing and writes a line
            /// to standard output, unlike the plugin, which animates the popup off screen.
            /// </summary>
            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                lock (_stack)
                {
                    if (!_stack.Remove(page))
                        throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                }
                Console.WriteLine($"[popup] remove {page.GetType().Name}");
                return page.Disappear();
            }
        }
    }
}
