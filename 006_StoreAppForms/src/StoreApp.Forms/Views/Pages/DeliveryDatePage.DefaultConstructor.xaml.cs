/*
 * Gives the reactive delivery date page a parameterless constructor that builds its XAML-declared
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Prism.Extensions.Markup;
using StoreApp.Forms.ViewModels.Pages;
using Core.FE.XAM.Prism.Converters;
using PrinoTec.Shared.Resources;
using Telerik.XamarinForms.Input;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class DeliveryDatePage : ReactiveContentPage<DeliveryDatePageViewModel>
    {
        public DeliveryDatePage()
        {
            // Named XAML elements stay null until this loads the markup, so it must run before
            // they are used.
            InitializeComponent();
        }
    }
}
