// Stand-in for Prism.Forms: application model types (Prism.AppModel, Prism.Common), the device service, page behaviors.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.AppModel
{
    public enum FlowDirection { LeftToRight, RightToLeft, MatchParent }

    public enum KeyboardType { Default, Chat, Email, Numeric, Plain, Telephone, Text, Url }

    public enum RuntimePlatform { Unknown, Android, iOS, macOS, Tizen, UWP, GTK, WPF }

    public interface IKeyboardMapper
    {
        Keyboard Map(KeyboardType keyboardType);
    }

    public class KeyboardMapper : IKeyboardMapper
    {
        public Keyboard Map(KeyboardType keyboardType) => keyboardType switch
        {
            KeyboardType.Chat => Keyboard.Chat,
            KeyboardType.Email => Keyboard.Email,
            KeyboardType.Numeric => Keyboard.Numeric,
            KeyboardType.Plain => Keyboard.Plain,
            KeyboardType.Telephone => Keyboard.Telephone,
            KeyboardType.Text => Keyboard.Text,
            KeyboardType.Url => Keyboard.Url,
            _ => Keyboard.Default,
        };
    }

    public interface IApplicationStore
    {
        IDictionary<string, object> Properties { get; }
        Task SavePropertiesAsync();
    }

    /// <summary>Keeps the properties for the life of the process.</summary>
    public class ApplicationStore : IApplicationStore
    {
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Nothing is persisted here; Prism's store exposes Application.Current.Properties and
        /// forwards this call to Application.Current.SavePropertiesAsync, so its values outlive the
        /// process.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;
    }
}

namespace Prism.Common
{
    public interface IApplicationProvider
    {
        Page MainPage { get; set; }
    }

    public class ApplicationProvider : IApplicationProvider
    {
        public Page MainPage
        {
            get => Application.Current.MainPage;
            set => Application.Current.MainPage = value;
        }
    }

    /// <summary>Knows the page it belongs to (each page's navigation service does).</summary>
    public interface IPageAware
    {
        Page Page { get; set; }
    }
}

namespace Prism.Services
{
    using Prism.AppModel;

    public interface IDeviceService
    {
        RuntimePlatform RuntimePlatform { get; }
        string DeviceRuntimePlatform { get; }
    }
}

namespace Prism.Behaviors
{
    public interface IPageBehaviorFactory
    {
        void ApplyPageBehaviors(Page page);
    }

    /// <summary>Keeps IActiveAware pages and view models told which tab (and which page of a tab's stack) is shown.</summary>
    public class PageBehaviorFactory : IPageBehaviorFactory
    {
        /// <summary>
        /// Only active-state tracking is done here, through event handlers; Prism's factory adds
        /// Behavior objects to page.Behaviors, among them one that forwards appearing and
        /// disappearing to IPageLifecycleAware.
        /// </summary>
        public virtual void ApplyPageBehaviors(Page page)
        {
            if (page is TabbedPage tabbedPage)
            {
                Page previous = tabbedPage.CurrentPage;
                tabbedPage.CurrentPageChanged += (sender, args) =>
                {
                    Navigation.PageUtilities.SetActive(previous, false);
                    previous = tabbedPage.CurrentPage;
                    Navigation.PageUtilities.SetActive(previous, true);
                };
            }
            else if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (sender, args) => SetActiveInStack(navigationPage);
                navigationPage.Popped += (sender, args) => { Navigation.PageUtilities.SetActive(args.Page, false); SetActiveInStack(navigationPage); };
                navigationPage.PoppedToRoot += (sender, args) => SetActiveInStack(navigationPage);
            }
        }

        private static void SetActiveInStack(NavigationPage navigationPage)
        {
            var isActive = !(navigationPage.Parent is TabbedPage tabbedPage) || ReferenceEquals(tabbedPage.CurrentPage, navigationPage);
            foreach (var page in navigationPage.Pages)
                Navigation.PageUtilities.SetActive(page, isActive && ReferenceEquals(page, navigationPage.CurrentPage));
        }
    }
}
