/*
 * Builds the results page, typed to ResultBarePageViewModel through the reactive base page, by
 * loading its XAML layout from the parameterless constructor.
 */
using Prism.Navigation;
using StoreApp.Forms.ViewModels.Pages;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.Models;
using ReactiveUI;
using System.Reactive.Linq;
using Prism.Services;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class ResultBarePage : ReactiveContentPage<ResultBarePageViewModel>
    {
        public ResultBarePage() : base()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Loads the XAML markup and creates the named controls, so nothing may use them before
            // this call.
            InitializeComponent();
        }
    }
}
