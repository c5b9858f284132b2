using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;
using StoreApp.Forms;
using StoreApp.Forms.Utilities;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.Views;
using StoreApp.Forms.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Xaml.XamlCompilationOptions;

namespace StoreApp.Forms.Views.Pages
{
	[XamlCompilation(Compile)]
	public sealed partial class MyAccountPage : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentPage<MyAccountPageViewModel>, Prism.Navigation.IFlyoutPageOptions
	{
	}
}
