/*
 * Static getters read values off a possibly null MainPageViewModel for the page's other partial
 * code. Most return a pair: the value, plus a flag that is true only when a view model exists.
 * That pair matches the (value, success) shape that Xamarin.Forms typed bindings use. The getters
 * keep no state, and they can be called in any order.
 */
using System.Collections.ObjectModel;
using System.Reactive;

using Xamarin.Forms;

using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Prism.Utilities;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using StoreApp.Forms.ViewModels.Pages;
using ReactiveUI;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class MainSectionsPage : ReactiveContentPage<MainPageViewModel>
    {
        /// <summary>
        /// IsBusy falls back to false, so a null view model yields (false, false), and a present
        /// but idle one yields (false, true).
        /// </summary>
        static (bool, bool) GetBusyContainer(MainPageViewModel? vm) => (vm?.IsBusy ?? false, vm != null);
        /// <summary>
        /// Hands back the view model itself as the object, or null when there is none.
        /// </summary>
        static object? GetVM(MainPageViewModel? vm) => vm;
        static (ReactiveCommand<Unit, Unit>?, bool) GetGoToMyAccount(MainPageViewModel? vm) => (vm?.GoToMyAccountCommand, vm != null);
        static object? GetVMMyAccount(MainPageViewModel? vm) => vm;
        static (ReactiveCommand<Unit, Unit>?, bool) GetGoToFavorites(MainPageViewModel? vm) => (vm?.GoToFavoritesCommand, vm != null);
        static object? GetVMFavorites(MainPageViewModel? vm) => vm;
        static (ReactiveCommand<Unit, Unit>?, bool) GetGoToMyOrders(MainPageViewModel? vm) => (vm?.GoToMyOrdersCommand, vm != null);
        static object? GetVMMyOrders(MainPageViewModel? vm) => vm;
        static (ReactiveCommand<Unit, Unit>?, bool) GetGoToMyNotifications(MainPageViewModel? vm) => (vm?.GoToMyNotificationsCommand, vm != null);
        static object? GetVMMyNotifications(MainPageViewModel? vm) => vm;
        static (ReactiveCommand<Unit, Unit>?, bool) GetContactUs(MainPageViewModel? vm) => (vm?.ContactUsCommand, vm != null);
        static object? GetVMContactUs(MainPageViewModel? vm) => vm;
        static (ReactiveCommand<Unit, Unit>?, bool) GetShare(MainPageViewModel? vm) => (vm?.ShareCommand, vm != null);
        static object? GetVMShare(MainPageViewModel? vm) => vm;
        static (ReactiveCommand<Unit, Unit>?, bool) GetChangeLanguage(MainPageViewModel? vm) => (vm?.ChangeLanguageCommand, vm != null);
        static object? GetVMChangeLanguage(MainPageViewModel? vm) => vm;
        static (ReactiveCommand<Unit, Unit>?, bool) GetGoToAbout(MainPageViewModel? vm) => (vm?.GoToAboutCommand, vm != null);
        static object? GetVMAbout(MainPageViewModel? vm) => vm;
        /// <summary>
        /// Gives the side menu's read-only collection, or null with a false flag when there is no
        /// view model.
        /// </summary>
        static (ReadOnlyObservableCollection<ItemDef>?, bool) GetSideMenuSectionItems(MainPageViewModel? vm) => (vm?.SideMenuSectionItems, vm != null);
        static object? GetVMSideMenuSectionItems(MainPageViewModel? vm) => vm;
    }
}
