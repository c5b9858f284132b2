/*
 * Describes one condition used when calculating the cart total: its kind, the category or item it
 * targets, and a numeric value. Json.NET constructs it through the annotated constructor, which
 * demands the id, type, condition and value keys and lets the category and item keys be null. The
 * copy constructor backs Clone and copies every property. ToString renders the instance as C#
 * object-initializer text for the debugger, listing only the targeting fields that the chosen
 * condition uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using PrinoTec.Shared.Enums;
using Core.Extensions;
using EnumsNET;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

/// <summary>
/// Represents conditions for calculating the total amount of the objects in the cart.
/// </summary>
[DebuggerDisplay($"{{{nameof(ToString)}(),nq}}")]
public sealed class CartCondition : ICloneable
{
    /// <summary>
    /// Required.Always makes deserialization fail if this key is missing or null.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public long AutoId { get; set; }
    
    [JsonProperty(Required = Required.Always)]
    public ConditionType Type { get; set; }

    [JsonProperty(Required = Required.Always)]
    public OrderConditionType Condition { get; set; }
    
    /// <summary>Category type to search on the cart. If it is null, then all categories are searched.</summary>
    [JsonProperty(Required = Required.AllowNull)]
    public CategoryType? CategoryType { get; set; }

    /// <summary>Category code to search on the cart. If it is null, then all categories are searched.</summary>
    [JsonProperty(Required = Required.AllowNull)]
    public string? CategoryCode { get; set; }
 
    /// <summary>Item code to search on the cart. If it is null, then all items are searched.</summary>
    [JsonProperty(Required = Required.AllowNull)]
    public string? ItemCode { get; set; }
    
    /// <summary>
    /// Required like AutoId, so a missing Value fails deserialization instead of silently becoming
    /// 0.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public double Value { get; set; } 

    /// <summary>Creates a new instance of <see cref="CartCondition"/></summary>
    [JsonConstructor]
    public CartCondition([JsonProperty(Required = Required.Always)] long autoId, 
                         [JsonProperty(Required = Required.Always)] ConditionType type, 
                         [JsonProperty(Required = Required.Always)] OrderConditionType condition, 
                         [JsonProperty(Required = Required.AllowNull)] CategoryType? categoryType, 
                         [JsonProperty(Required = Required.AllowNull)] string? categoryCode, 
                         [JsonProperty(Required = Required.AllowNull)] string? itemCode, 
                         [JsonProperty(Required = Required.Always)] double value)
    {
        // Values are stored without validation; empty codes or an out-of-range enum value are kept
        // as given.
        AutoId = autoId;
        Type = type;
        Condition = condition;
        CategoryType = categoryType;
        CategoryCode = categoryCode;
        ItemCode = itemCode;
        Value = value;
    }
    
    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="cartCondition"></param>
    public CartCondition(CartCondition cartCondition)
    {
        // A null source fails here with a named argument, not later on a property read.
        if (cartCondition == null) throw new ArgumentNullException(nameof(cartCondition));
        // Every property is a value type, a nullable value or a string, so the copy shares no
        // mutable state with the source.
        AutoId = cartCondition.AutoId;
        Type = cartCondition.Type;
        Condition = cartCondition.Condition;
        CategoryType = cartCondition.CategoryType;
        CategoryCode = cartCondition.CategoryCode;
        ItemCode = cartCondition.ItemCode;
        Value = cartCondition.Value;
    }
    

    /// <summary>
    /// Creates an exact copy of the instance
    /// </summary>
    public CartCondition Clone() => new CartCondition(this);

    /// <summary>
    /// Comma-separated body of the initializer, e.g. "AutoId = 7, Condition = ..., Type = ...,
    /// Value = 3".
    /// </summary>
    public string ToInitializedObjectPropertiesString() => string.Join(", ", GetToStringProperties());

    /// <summary>
    /// Wraps the property list in braces to form an object initializer.
    /// </summary>
    public string ToObjectInitializerString() => "{ " + ToInitializedObjectPropertiesString() + " }";
    
    /// <summary>
    /// Order is fixed: AutoId, Condition, the targeting fields for that condition, Type, Value.
    /// </summary>
    private string[] GetToStringProperties()
    {
        List<string> tmpProperties = new List<string>(2);
        tmpProperties.Add($"{nameof(AutoId)} = {AutoId.ToString(CultureInfo.InvariantCulture)}");
        // Enum values print as the fully qualified type name plus the EnumsNET member name, so the
        // text reads as a C# expression.
        tmpProperties.Add($"{nameof(Condition)} = {typeof(OrderConditionType).FullName}.{Condition.AsString(EnumFormat.Name)}");
        // CategoryType and CategoryCode appear only for SpecificCategoryCount; any other condition
        // hides them even when they are set.
        if (this.Condition == OrderConditionType.SpecificCategoryCount)
            tmpProperties.Add($"{nameof(CategoryType)} = {typeof(CategoryType).FullName}.{(CategoryType.HasValue ? CategoryType.Value.AsString(EnumFormat.Name) : "null")}");
        if (this.Condition == OrderConditionType.SpecificCategoryCount)
            tmpProperties.Add($"{nameof(CategoryCode)} = {(CategoryCode != null ? "\"" + CategoryCode.ToString(CultureInfo.InvariantCulture) + "\"" : "null")}");
        // ItemCode appears only for SpecificItemCount; for example ItemCode "A1" adds ItemCode =
        // "A1" between Condition and Type.
        if (this.Condition == OrderConditionType.SpecificItemCount)
            tmpProperties.Add($"{nameof(ItemCode)} = {(ItemCode != null ? "\"" + ItemCode.ToString(CultureInfo.InvariantCulture) + "\"" : "null")}");
        tmpProperties.Add($"{nameof(Type)} = {typeof(ConditionType).FullName}.{Type.AsString(EnumFormat.Name)}");
        // Invariant culture keeps the decimal point, so 2.5 prints as 2.5 under every locale.
        tmpProperties.Add($"{nameof(Value)} = {Value.ToString(CultureInfo.InvariantCulture)}");
        return tmpProperties.ToArray();
    }

    /// <summary>
    /// Produces text such as new global::PrinoTec.Shared.Models.OnlineStore.CartCondition { AutoId
    /// = 1, ... }, which DebuggerDisplay shows unquoted.
    /// </summary>
    public sealed override string ToString() => $"new global::{typeof(CartCondition).FullName} {ToObjectInitializerString()}";

    /// <summary>
    /// The untyped interface member returns the typed clone.
    /// </summary>
    object ICloneable.Clone() => Clone();
}
