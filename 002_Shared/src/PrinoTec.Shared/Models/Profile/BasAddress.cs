/*
 * Holds one address as a reactive view model whose four properties, Id, Street, SpecialMark and
 * LastUse, can change after construction and are read from and written to JSON under the names
 * given in their attributes. Cloning runs through the copy constructor, which copies each property
 * value into a new instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Newtonsoft.Json;
using ReactiveUI.Fody.Helpers;

namespace PrinoTec.Shared.Models.Profile;

public class BasAddress : BaseReactiveViewModel, ICloneable
{
    [Reactive, JsonProperty("ID")]
    public int Id { get; set; }

    [Reactive, JsonProperty("Street")]
    public string Street { get; set; }
    
    [Reactive, JsonProperty("SpecialMark")]
    public string SpecialMark { get; set; }
    
    [Reactive, JsonProperty("LastUse")]
    public bool LastUse { get; set; }

    public static readonly Func<BasAddress, int> IdGetter = static (BasAddress x) => x.Id;

    public static readonly Func<BasAddress, BasAddress, bool> EqualityComparer = delegate (BasAddress f, BasAddress s) { return f == s; };

    /// <summary>
    /// Stores the values as given, without trimming or null checks, so a missing Street or
    /// SpecialMark stays null.
    /// </summary>
    [JsonConstructor]
    public BasAddress([JsonProperty("ID")]
                          int id,
                      [JsonProperty("Street")]
                          string street, 
                      [JsonProperty("SpecialMark")]
                          string specialMark, 
                      [JsonProperty("LastUse")]
                          bool lastUse
                )
    {
        Id = id;
        Street = street;
        SpecialMark = specialMark;
        LastUse = lastUse;
    }

    public BasAddress(BasAddress basAddress)
    {
        // Rejects null before any property is read; Clone passes this, so it never reaches the
        // throw.
        if (basAddress == null)
        {
            throw new ArgumentNullException(nameof(basAddress));
        }
        Id = basAddress.Id;
        Street = basAddress.Street;
        SpecialMark = basAddress.SpecialMark;
        LastUse = basAddress.LastUse;
    }

    public BasAddress Clone() => new BasAddress(this);
    object ICloneable.Clone() => Clone();
}
