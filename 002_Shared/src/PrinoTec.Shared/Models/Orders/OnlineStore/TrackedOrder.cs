/*
 * Represents an order as shown in order tracking, holding identifiers, order date, total, status,
 * a reject reason, a delivery date and its tracking steps, as a reactive view model for UI
 * binding. Json.NET fills it through the annotated constructor using the server's key names, with
 * OrderStatus read and written as its enum name. The copy constructor deep-copies the step array
 * by cloning each OrderTrackingStep, and Clone builds on it. Equality and hashing cover every
 * property, handling step arrays through IsOrderIndependentEqualTo and GetOrderIndependentHashCode
 * from Core.Extensions. ToString gives a multi-line summary that leaves the steps out.
 */
using System;
using System.Linq;
using PrinoTec.Shared.Enums;
using Core.Extensions;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using EnumsNET;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ReactiveUI.Fody.Helpers;

namespace PrinoTec.Shared.Models.Orders.OnlineStore;

#nullable enable

/// <summary>
/// Not sealed, so equality checks runtime types: a derived instance never equals a plain
/// TrackedOrder.
/// </summary>
public class TrackedOrder : BaseReactiveViewModel, IEquatable<TrackedOrder>, ICloneable
{
    #region Initializable Properties

    [Reactive, JsonProperty("OrderId")]
    public long OrderId { get; set; }
    
    /// <summary>
    /// Bound to the OrderTrakingId key exactly as spelled; changing the attribute text would stop
    /// the value from binding.
    /// </summary>
    [Reactive, JsonProperty("OrderTrakingId")]
    public long OrderTrackingId { get; set; }
    
    [Reactive, JsonProperty("OrderDate")]
    public DateTime OrderDate { get; set; }
    
    [Reactive, JsonProperty("TotalValue")]
    public double TotalValue { get; set; }
    
    /// <summary>
    /// StringEnumConverter writes the member name instead of its number and reads a name back into
    /// the enum.
    /// </summary>
    [Reactive, JsonProperty("OrderStatus"), JsonConverter(typeof(StringEnumConverter))]
    public OrderStatus OrderStatus { get; set; }
    
    [Reactive, JsonProperty("RejectReason")]
    public string? RejectReason { get; set; }
    
    /// <summary>
    /// Filled from the SendDate key; stays null when the key is absent.
    /// </summary>
    [Reactive, JsonProperty("SendDate")]
    public DateTime? DeliveryDate { get; set; }
    
    /// <summary>
    /// Filled from the StepTrakings key; may be null as well as empty.
    /// </summary>
    [Reactive, JsonProperty("StepTrakings")]
    public OrderTrackingStep[]? StepTrackings { get; set; }


    /// <summary>Creates a new instance of <see cref="TrackedOrder"/></summary>
    [JsonConstructor]
    public TrackedOrder([JsonProperty("OrderId")] long orderId, [JsonProperty("OrderTrakingId")] long orderTrackingId, [JsonProperty("OrderDate")] DateTime orderDate, [JsonProperty("TotalValue")] double totalValue, [JsonProperty("OrderStatus"), JsonConverter(typeof(StringEnumConverter))] OrderStatus orderStatus, [JsonProperty("RejectReason")] string? rejectReason, [JsonProperty("SendDate")] DateTime? deliveryDate, [JsonProperty("StepTrakings")] OrderTrackingStep[]? stepTrackings)
    {
        OrderId = orderId;
        OrderTrackingId = orderTrackingId;
        OrderDate = orderDate;
        TotalValue = totalValue;
        OrderStatus = orderStatus;
        RejectReason = rejectReason;
        DeliveryDate = deliveryDate;
        // The step array is kept by reference, so later edits through the caller's array show up
        // here.
        StepTrackings = stepTrackings;
    }

    #endregion

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="trackedOrder"></param>
    public TrackedOrder(TrackedOrder trackedOrder)
    {
        // A null source throws NullReferenceException at this first read.
        OrderId = trackedOrder.OrderId;
        OrderTrackingId = trackedOrder.OrderTrackingId;
        OrderDate = trackedOrder.OrderDate;
        TotalValue = trackedOrder.TotalValue;
        OrderStatus = trackedOrder.OrderStatus;
        RejectReason = (string?)trackedOrder.RejectReason?.Clone();
        DeliveryDate = trackedOrder.DeliveryDate;
        // Each step is cloned into a new array, so editing the copy's steps leaves the original's
        // untouched; a null array stays null.
        StepTrackings = trackedOrder.StepTrackings?.Select(st => st.Clone()).ToArray();
    }

    #region  Object Overrides (Object initializer, ToString, Equality, HashCode)

    public TrackedOrder Clone() => new(this);

    /// <summary>
    /// Checks only for business equality, not implementation equality and not referential equality. Assumes that actual type is the expected one.
    /// </summary>
    protected bool EqualsInner(TrackedOrder? other)
    {
        // TotalValue uses double.Equals rather than ==, so two NaN totals count as equal. The
        // argument must be non-null.
        return
            // Equality check of identifiable properties
            OrderId == other.OrderId &&
            OrderTrackingId == other.OrderTrackingId &&
            OrderDate == other.OrderDate &&
            TotalValue.Equals(other.TotalValue) &&
            OrderStatus == other.OrderStatus &&
            string.Equals(RejectReason, other.RejectReason, StringComparison.Ordinal) &&
            DeliveryDate == other.DeliveryDate &&
            StepTrackings.IsOrderIndependentEqualTo(other.StepTrackings);
    }

    /// <summary>
    /// Checks only for business equality, not implementation equality and not referential equality. Does not assume that actual type is the expected one.
    /// </summary>
    private bool EqualsInnerWithTypeCheck(TrackedOrder? other) => other.GetType() == GetType() && EqualsInner(other);

    public override string ToString()
    {
        // One "Label: value" line per field, joined by a comma and newline, e.g. "OrderId: 12,"
        // then "OrderTrackingId: 3,". Interpolated dates and the total follow the current culture;
        // a null RejectReason or DeliveryDate leaves nothing after its label.
        return string.Join(
            "," + Environment.NewLine,
            $"OrderId: {OrderId}",
            $"OrderTrackingId: {OrderTrackingId}",
            $"OrderDate: {OrderDate}",
            $"TotalValue: {TotalValue}",
            "OrderStatus: " + OrderStatus.AsString(),
            "RejectReason: " + RejectReason,
            $"DeliveryDate: {DeliveryDate}"
        );
    }

    /// <summary>
    /// Checks only for business equality, not implementation equality and not referential equality. 
    /// </summary>
    public override bool Equals(object? other)
    {
        if (ReferenceEquals(this, other)) return true;
        // Matches only objects whose runtime type is exactly TrackedOrder.
        return other is TrackedOrder otherOrg && other.GetType() == typeof(TrackedOrder) && EqualsInner(otherOrg);
    }

    public override int GetHashCode()
    {
        // Mixes the same eight properties EqualsInner compares, so equal orders give equal hashes;
        // a null RejectReason contributes 0.
        var hash = new HashCode();
        // Hashing identifiable properties
        hash.Add(OrderId);
        hash.Add(OrderTrackingId);
        hash.Add(OrderDate);
        hash.Add(TotalValue);
        hash.Add(OrderStatus);
        hash.Add(RejectReason == null ? 0 : StringComparer.Ordinal.GetHashCode(RejectReason));
        hash.Add(DeliveryDate);
        // Hashes the step array through GetOrderIndependentHashCode, the counterpart of the
        // comparison in EqualsInner.
        hash.Add(StepTrackings.GetOrderIndependentHashCode());
        // Finalize
        return hash.ToHashCode();
    }

    #endregion
    
    #region Equality operators

    /// <summary>
    /// Static object.Equals returns true for two nulls, false for one null, and otherwise calls the
    /// overridden Equals(object).
    /// </summary>
    public static bool operator ==(TrackedOrder? left, TrackedOrder? right) => Equals(left, right);

    public static bool operator !=(TrackedOrder? left, TrackedOrder? right) => !Equals(left, right);

    #endregion

    #region Implicit clone implementation (for those situations where cloning implements meaningful than just creating a new object instance)

    object ICloneable.Clone() => Clone();

    /// <summary>
    /// Null is never equal; the same reference short-circuits, otherwise runtime types must match
    /// before fields are compared.
    /// </summary>
    public bool Equals(TrackedOrder? other) => other != null && (ReferenceEquals(this, other) || EqualsInnerWithTypeCheck(other));

    #endregion
}

#nullable disable
