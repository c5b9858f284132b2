/*
 * Holds one step of an order's tracking timeline as a reactive view model, so bound UI sees
 * changes to its fields. Json.NET fills it through the annotated constructor, mapping keys such as
 * TabID, DisplayedOrderID and MaxDate onto the properties; the comment and both dates may be
 * omitted and then stay null. The copy constructor backs Clone, which TrackedOrder uses to copy
 * its step arrays. Equality compares all seven fields, strings ordinally, and GetHashCode mixes
 * the same seven fields, so equal steps hash alike.
 */
using System;
using PrinoTec.Shared.Enums;
using Core.Extensions;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Newtonsoft.Json;
using ReactiveUI.Fody.Helpers;

namespace PrinoTec.Shared.Models.Orders.OnlineStore;

#nullable enable

/// <summary>
/// Not sealed, so equality checks runtime types: an instance of a derived type never equals a plain
/// OrderTrackingStep.
/// </summary>
public class OrderTrackingStep : BaseReactiveViewModel, IEquatable<OrderTrackingStep>, ICloneable
{
    #region Initializable Properties

    /// <summary>
    /// [Reactive] lets ReactiveUI.Fody weave change notification into the setter; the JSON key is
    /// TabID.
    /// </summary>
    [Reactive, JsonProperty("TabID")]
    public int TabId { get; set; }
    
    [Reactive, JsonProperty("TabName")]
    public string? TabName { get; set; }
    
    [Reactive, JsonProperty("IsComplete")]
    public bool IsComplete { get; set; }
    
    [Reactive, JsonProperty("DisplayedOrderID")]
    public int DisplayedOrderId { get; set; }
    
    [Reactive, JsonProperty("Comment")]
    public string? Comment { get; set; }
    
    [Reactive, JsonProperty("Date")]
    public DateTime? Date { get; set; }
    
    /// <summary>
    /// Bound to the MaxDate key, not to the property name.
    /// </summary>
    [Reactive, JsonProperty("MaxDate")]
    public DateTime? MaximumDate { get; set; }


    /// <summary>Creates a new instance of <see cref="OrderTrackingStep"/></summary>
    [JsonConstructor]
    public OrderTrackingStep([JsonProperty("TabID")] int tabId, [JsonProperty("TabName")] string? tabName, [JsonProperty("IsComplete")] bool isComplete, [JsonProperty("DisplayedOrderID")] int displayedOrderId, [JsonProperty("Comment")] string? comment = null, [JsonProperty("Date")] DateTime? date = null, [JsonProperty("MaxDate")] DateTime? maximumDate = null)
    {
        // Values are stored without checks; omitted optional arguments leave Comment, Date and
        // MaximumDate null.
        TabId = tabId;
        TabName = tabName;
        IsComplete = isComplete;
        DisplayedOrderId = displayedOrderId;
        Comment = comment;
        Date = date;
        MaximumDate = maximumDate;
    }

    #endregion

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="orderTrackingStep"></param>
    public OrderTrackingStep(OrderTrackingStep orderTrackingStep)
    {
        // A null source throws NullReferenceException at this first read.
        TabId = orderTrackingStep.TabId;
        TabName = orderTrackingStep.TabName;
        IsComplete = orderTrackingStep.IsComplete;
        DisplayedOrderId = orderTrackingStep.DisplayedOrderId;
        Comment = orderTrackingStep.Comment;
        Date = orderTrackingStep.Date;
        MaximumDate = orderTrackingStep.MaximumDate;
    }

    #region  Object Overrides (Object initializer, ToString, Equality, HashCode)

    /// <summary>
    /// A field-by-field copy is complete here because every field is a value type, a nullable value
    /// or a string.
    /// </summary>
    public OrderTrackingStep Clone() => new(this);

    /// <summary>
    /// Checks only for business equality, not implementation equality and not referential equality. Assumes that actual type is the expected one.
    /// </summary>
    protected bool EqualsInner(OrderTrackingStep? other)
    {
        // All seven fields decide equality; strings compare ordinally, so "Done" and "done"
        // differ, and two null dates count as equal. The argument must be non-null.
        return
            // Equality check of identifiable properties
            TabId == other.TabId &&
            string.Equals(TabName, other.TabName, StringComparison.Ordinal) &&
            IsComplete == other.IsComplete &&
            DisplayedOrderId == other.DisplayedOrderId &&
            string.Equals(Comment, other.Comment, StringComparison.Ordinal) &&
            Date == other.Date &&
            MaximumDate == other.MaximumDate;
    }
    
    /// <summary>
    /// Checks only for business equality, not implementation equality and not referential equality. Does not assume that actual type is the expected one.
    /// </summary>
    private bool EqualsInnerWithTypeCheck(OrderTrackingStep? other) => other.GetType() == GetType() && EqualsInner(other);

    /// <summary>
    /// Checks only for business equality, not implementation equality and not referential equality. 
    /// </summary>
    public override bool Equals(object? other)
    {
        if (ReferenceEquals(this, other)) return true;
        // Matches only objects whose runtime type is exactly OrderTrackingStep; the typed Equals
        // instead requires the same runtime type as this instance.
        return other is OrderTrackingStep otherOrg && other.GetType() == typeof(OrderTrackingStep) && EqualsInner(otherOrg);
    }

    /// <summary>
    /// Mixes the same seven fields EqualsInner compares, with a null string contributing 0, so
    /// equal steps give equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        // Hashing identifiable properties
        hash.Add(TabId);
        hash.Add(TabName == null ? 0 : StringComparer.Ordinal.GetHashCode(TabName));
        hash.Add(IsComplete);
        hash.Add(DisplayedOrderId);
        hash.Add(Comment == null ? 0 : StringComparer.Ordinal.GetHashCode(Comment));
        hash.Add(Date);
        hash.Add(MaximumDate);
        // Finalize
        return hash.ToHashCode();
    }

    #endregion
    
    #region Equality operators

    /// <summary>
    /// Static object.Equals returns true for two nulls, false for one null, and otherwise calls the
    /// overridden Equals(object).
    /// </summary>
    public static bool operator ==(OrderTrackingStep? left, OrderTrackingStep? right) => Equals(left, right);

    public static bool operator !=(OrderTrackingStep? left, OrderTrackingStep? right) => !Equals(left, right);

    #endregion

    #region Implicit clone implementation (for those situations where cloning implements meaningful than just creating a new object instance)

    object ICloneable.Clone() => Clone();

    /// <summary>
    /// Null is never equal; the same reference short-circuits, otherwise the runtime types must
    /// match before fields are compared.
    /// </summary>
    public bool Equals(OrderTrackingStep? other) => other != null && (ReferenceEquals(this, other) || EqualsInnerWithTypeCheck(other));

    #endregion
}
