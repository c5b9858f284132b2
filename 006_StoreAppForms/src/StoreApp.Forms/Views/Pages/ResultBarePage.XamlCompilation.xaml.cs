using StoreApp.Forms.ViewModels.Pages;
using Core.FE.XAM.Prism.Pages.Reactive;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ResultBarePage : ReactiveContentPage<ResultBarePageViewModel>
    {
    }
}
