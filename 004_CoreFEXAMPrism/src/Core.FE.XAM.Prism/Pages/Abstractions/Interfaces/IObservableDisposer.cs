using System.Reactive.Disposables;

namespace Core.FE.XAM.Prism.Pages.Abstractions.Interfaces
{
    /// <summary>A view whose bindings are disposed with it.</summary>
    public interface IObservableDisposer
    {
        CompositeDisposable ViewBindings { get; }
    }
}
