/*
 * Empty view model with only a parameterless constructor and no base class, so it has no state,
 * commands or navigation handling. A page bound to it has nothing to show beyond the object
 * itself.
 */
using System.Reactive;
using System.Reactive.Linq;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Utilities = Core.FE.Utilities;
using StoreApp;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Prism.Commands;
using Core.Utilities.Abstractions.Interfaces;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed class BlankPageViewModel
    {
        public BlankPageViewModel()
        {
        }
    }
}
