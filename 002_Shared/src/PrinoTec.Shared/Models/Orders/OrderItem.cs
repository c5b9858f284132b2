using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;

namespace PrinoTec.Shared.Models.Orders
{
  /// <summary>
  /// Immutable item whose equality and hash use Code (ordinal), Quantity and UnitCode together.
  /// </summary>
  public sealed class OrderItem : IEquatable<OrderItem>, ICloneable
  {
    /// <summary>
    /// Required.Always makes deserialization throw when the "Code" key is absent.
    /// </summary>
    [JsonProperty(
      "Code", NullValueHandling = NullValueHandling.Include,
      DefaultValueHandling = DefaultValueHandling.Populate,
      Required = Required.Always)]
    public string Code { get; }

    [JsonProperty(
      "Quantity", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Ignore,
      Required = Required.Default)]
    public double Quantity { get; }

    [JsonProperty(
      "UnitCode", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Ignore,
      Required = Required.Default)]
    public int UnitCode { get; }

    [JsonConstructor]
    public OrderItem(
      [JsonProperty(
        "Code", NullValueHandling = NullValueHandling.Include,
        DefaultValueHandling = DefaultValueHandling.Populate,
        Required = Required.Always)]
                    string code,

      [JsonProperty(
        "Quantity", NullValueHandling = NullValueHandling.Include,
        DefaultValueHandling = DefaultValueHandling.Populate,
        Required = Required.Always)]
                    double quantity,

      [JsonProperty(
        "UnitCode", NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Ignore,
        Required = Required.Default)]
                    int unitCode)
    {
      // Null, empty or whitespace-only codes throw; others are stored trimmed, so " A12 " becomes
      // "A12".
      Code = (!string.IsNullOrWhiteSpace(code) ? code.Trim() : null)
        ?? throw new ArgumentNullException(nameof(code));

      Quantity = quantity;

      UnitCode = unitCode;
    }

    public OrderItem(OrderItem orderItem)
    {
      if (orderItem is null)
        throw new ArgumentNullException(nameof(orderItem));
      Code = orderItem.Code;
      Quantity = orderItem.Quantity;
      UnitCode = orderItem.UnitCode;
    }

    /// <summary>
    /// The copy has equal fields, so it compares equal to the source and has the same hash.
    /// </summary>
    public OrderItem Clone() => new OrderItem(this);

    public string[] GetToStringProperties()
    {
      // Invariant culture keeps output stable across locales, e.g. Quantity 2.5 prints "2.5",
      // never "2,5".
      return new string[]
      {
                "Code = \"" + Code.ToString(CultureInfo.InvariantCulture) + "\""
                ,"Quantity = " + Quantity.ToString(CultureInfo.InvariantCulture)
                ,"UnitCode = " + UnitCode.ToString(CultureInfo.InvariantCulture)
      };
    }

    /// <summary>
    /// <para>Returns everything that can be used in a constructor, method invocation, or object, collection, or array initializer surrounded by {...}. Example: 'Prop1 = 42, Prop2 = "foo"'</para>
    /// <para>Does not return quotes or curly brackets so they can be added where needed in code.</para>
    /// </summary>
    /// <returns>for use with object initializers, even for C# 2.0</returns>
    public string ToInitializedObjectPropertiesString()
    {
      return string.Join(", ", GetToStringProperties());
    }

    /// <summary>
    /// <para>Returns everything combined with the Equals method the object initializer syntax, so the result can be used to paste/create the object in compileable c#</para>
    /// </summary>
    /// <returns>the object initializer syntax, so the result can be used to paste/create the object in compileable c#</returns>
    public string ToObjectInitializerString()
    {
      return "{ " + ToInitializedObjectPropertiesString() + " }";
    }

    private bool EqualsInner(OrderItem other)
    {
      // double.Equals treats NaN as equal to NaN, but 0.1 + 0.2 does not equal 0.3, so quantities
      // must match exactly.
      return string.Equals(Code, other.Code, StringComparison.Ordinal)
        && Quantity.Equals(other.Quantity)
        && UnitCode == other.UnitCode;
    }

    /// <summary>
    /// Gives e.g. new global::PrinoTec.Shared.Models.Orders.OrderItem { Code = "A12", Quantity =
    /// 2.5, UnitCode = 3 }.
    /// </summary>
    public override string ToString()
    {
      return "new global::" + typeof(OrderItem).FullName + " " + ToObjectInitializerString();
    }

    public override bool Equals(object other)
    {
      // With an object operand, == is reference equality here, not the overloaded operator.
      return 
        this == other
        ||
        other is OrderItem objectOther
        && EqualsInner(objectOther);
    }

    /// <summary>
    /// Uses the same fields and ordinal comparison as EqualsInner, so equal items always hash
    /// alike.
    /// </summary>
    public override int GetHashCode()
    {
      HashCode hashCode = new HashCode();
      hashCode.Add(Code, StringComparer.Ordinal);
      hashCode.Add(Quantity);
      hashCode.Add(UnitCode);
      return hashCode.ToHashCode();
    }

    public static bool operator ==(OrderItem left, OrderItem right)
    {
      // object.Equals returns true for two nulls and false for one null before calling
      // Equals(object).
      return object.Equals(left, right);
    }

    public static bool operator !=(OrderItem left, OrderItem right)
    {
      return !object.Equals(left, right);
    }

    object ICloneable.Clone() => Clone();

    public bool Equals(OrderItem other)
      =>
      other is not null
      &&
      (
        ReferenceEquals(this, other)
        ||
        EqualsInner(other)
      );
  }
}
