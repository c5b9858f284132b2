using Core.FE.XAM.Services.Abstractions.Interfaces;

namespace Core.FE.XAM.Pages.Abstractions.Interfaces
{
    /// <summary>The view model of a page or popup that hands a result back to the one that opened it.</summary>
    public interface IResultPageViewModel<T>
    {
        IDismissToken<T> DismissToken { get; set; }
    }
}
