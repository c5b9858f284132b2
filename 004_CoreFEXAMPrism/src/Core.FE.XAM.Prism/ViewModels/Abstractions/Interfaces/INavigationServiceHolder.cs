using Prism.Navigation;

namespace Core.FE.XAM.Prism.ViewModels.Abstractions.Interfaces
{
    /// <summary>A view model that navigates with its page's own navigation service.</summary>
    public interface INavigationServiceHolder
    {
        INavigationService NavigationService { get; }
    }
}
