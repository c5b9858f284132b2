/*
 * Pairs an id and display name with an arbitrary payload, plus a selection flag.
 */
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using ReactiveUI.Fody.Helpers;

namespace StoreApp.Forms.Models;

public sealed class SelectableDisplayModel : BaseReactiveViewModel
{
    public SelectableDisplayModel(string id, string name, object data)
    {
        Id = id;
        Name = name;
        Data = data;
    }

    public string Id { get; }

    public string Name { get; }

    public object Data { get; }

    /// <summary>
    /// Fody weaves change notification into this setter, so bound views see selection changes.
    /// </summary>
    [Reactive] public bool IsSelected { get; set; }
}
