/*
 * Immutable description of a sellable unit: its code, name, up and down conversion factors,
 * main/default/fraction flags, and price with its pre-discount price. Newtonsoft.Json builds
 * instances through the validating constructor, which trims the name and turns missing or
 * non-positive prices into 0. The copy constructor backs Clone. Equality checks every property,
 * with prices compared within a tolerance, while the hash leaves prices out. The string helpers
 * build object-initializer text that ToString and the debugger display show.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using PrinoTec.Shared.Models.Ids;
using DryIoc;
using Newtonsoft.Json;
using Core.Utilities;
using JetBrains.Annotations;
using static System.Globalization.CultureInfo;

namespace PrinoTec.Shared.Models.Inventory.OnlineStore
{

    /// <summary>
    /// Unit of a measurement, would be a set like "1 box", "1 pallet",  "1 euro palette"
    /// </summary>
    [DebuggerDisplay("{ToInitializedObjectPropertiesString(),nq}")]
    public sealed partial class UnitDefDtoBare : IEquatable<UnitDefDtoBare>, ICloneable
    {

        #region Properties

        /// <summary>
        /// Required.Always makes deserialization fail when Code is absent, and the constructor also
        /// rejects values of 0 or below.
        /// </summary>
        [JsonProperty(nameof(Code), Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        public int Code { get; }

        [JsonProperty(nameof(Name), Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        public string Name { get; }

        /// <summary>
        /// Not required in JSON, so an omitted value reaches the constructor as 0, which its
        /// non-negative check accepts.
        /// </summary>
        [JsonProperty(nameof(UpConverter), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
        public double UpConverter { get; }

        [JsonProperty(nameof(DownConverter), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)]
        public double DownConverter { get; }

        [JsonProperty(nameof(IsMainUnit), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 4)]
        public bool IsMainUnit { get; }

        /// <summary>
        /// Order 7 places IsDefaultUnit after Price and PriceBeforeDiscount in serialized output,
        /// although it is declared before them here.
        /// </summary>
        [JsonProperty(nameof(IsDefaultUnit), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)]
        public bool IsDefaultUnit { get; }

        /// <summary>
        /// Never negative or NaN: the constructor stores 0 whenever the incoming nullable price is
        /// null or not above zero.
        /// </summary>
        [JsonProperty(nameof(Price), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)]
        public double Price { get; }

        [JsonProperty(nameof(PriceBeforeDiscount), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)]
        public double PriceBeforeDiscount { get; }

        [JsonProperty(nameof(IsUseFractions), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)]
        public bool IsUseFractions { get; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Newtonsoft matches JSON properties to these parameters by the names in their
        /// JsonProperty attributes, so deserialized objects pass through the same validation as
        /// objects built in code.
        /// </summary>
        [JsonConstructor]
        public UnitDefDtoBare([JsonProperty(nameof(Code), Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] int code,
            [JsonProperty(nameof(Name), Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)] string name,
            [JsonProperty(nameof(UpConverter), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)] double upConverter,
            [JsonProperty(nameof(DownConverter), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)] double downConverter,
            [JsonProperty(nameof(IsMainUnit), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 4)] bool isMainUnit,
            [JsonProperty(nameof(IsDefaultUnit), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)] bool isDefaultUnit,
            [JsonProperty(nameof(Price), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)] double? price,
            [JsonProperty(nameof(PriceBeforeDiscount), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)] double? priceBeforeDiscount,
            [JsonProperty(nameof(IsUseFractions), Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)] bool isUseFractions)
        {
            // Only positive codes are allowed, so for example 0 or -3 throws.
            if (code <= 0) throw new ArgumentOutOfRangeException(nameof(code));
            this.Code = code;
            // Surrounding whitespace is removed, so "  Box " is stored as "Box". A null, empty or
            // whitespace-only name throws ArgumentNullException, even when the argument is not
            // null.
            this.Name = !string.IsNullOrWhiteSpace(name) ? name.Trim() : throw new ArgumentNullException(nameof(name));
            // The negated form also rejects NaN, because every comparison with NaN is false. For
            // example, -1 and NaN throw, while 0 is accepted.
            if (!(upConverter >= 0)) throw new ArgumentOutOfRangeException(nameof(upConverter));
            this.UpConverter = upConverter;
            if (!(downConverter >= 0)) throw new ArgumentOutOfRangeException(nameof(downConverter));
            this.DownConverter = downConverter;
            this.IsMainUnit = isMainUnit;
            this.IsDefaultUnit = isDefaultUnit;
            // Traced: null gives 0, -5 gives 0, NaN gives 0 (NaN > 0 is false), and 12.5 stays
            // 12.5.
            this.Price = price is { } priceValue && priceValue > 0 ? priceValue : 0;
            this.PriceBeforeDiscount = priceBeforeDiscount is { } priceBeforeDiscountValue && priceBeforeDiscountValue > 0 ? priceBeforeDiscountValue : 0;
            this.IsUseFractions = isUseFractions;
        }

        /// <summary>
        /// The source was already validated by its own constructor, so the values are copied as
        /// they are without repeating the checks.
        /// </summary>
        public UnitDefDtoBare(in UnitDefDtoBare unitDef)
        {
            // Rejects a null source before any property is read.
            if (unitDef == null) throw new ArgumentNullException(nameof(unitDef));
            this.Code = unitDef.Code;
            this.Name = unitDef.Name;
            this.UpConverter = unitDef.UpConverter;
            this.DownConverter = unitDef.DownConverter;
            this.IsMainUnit = unitDef.IsMainUnit;
            this.IsDefaultUnit = unitDef.IsDefaultUnit;
            this.Price = unitDef.Price;
            this.PriceBeforeDiscount = unitDef.PriceBeforeDiscount;
            this.IsUseFractions = unitDef.IsUseFractions;
        }
        #endregion Constructors

        #region ToString and other non-Equals implementations

        /// <summary>
        /// One-line string listing all properties supporting auto-formatting - and the ToString of the base-class is overwritten as well!
        /// </summary>
        public string[] GetToStringProperties()
        {
            // Each entry is "Property = value" formatted with the invariant culture, so 1.5 always
            // prints as "1.5" whatever the current locale. Name is wrapped in quotes.
            return new string[] {
                "Code = " + this.Code.ToString(InvariantCulture),
                 "Name = \"" + this.Name.ToString(InvariantCulture) + "\"",
                 "UpConverter = " + this.UpConverter.ToString(InvariantCulture),
                 "DownConverter = " + this.DownConverter.ToString(InvariantCulture),
                 "IsMainUnit = " + this.IsMainUnit.ToString(InvariantCulture),
                 "IsDefaultUnit = " + this.IsDefaultUnit.ToString(InvariantCulture),
                 "Price = " + this.Price.ToString(InvariantCulture),
                 "PriceBeforeDiscount = " + this.PriceBeforeDiscount.ToString(InvariantCulture),
                 "IsUseFractions = " + this.IsUseFractions.ToString(InvariantCulture),
            };
        }

        /// <summary>
        /// One-line string listing all property values supporting auto-formatting
        /// </summary>
        public string ToInitializedObjectPropertiesString() => string.Join(", ", GetToStringProperties());

        /// <summary>
        /// One-line string listing all property names supporting auto-formatting
        /// </summary>
        public string ToObjectInitializerString() => "{ " + this.ToInitializedObjectPropertiesString() + " }";

        #endregion ToString and other non-Equals implementations
        #region Equals and GetHashCode implementation

        /// <summary>
        /// Compares properties in this order and returns false at the first mismatch. Code, flags
        /// and converters must match exactly and Name must match ordinally, but the two prices use
        /// MathUtilities.EqualWithTolerance with 0.01. Callers must pass a non-null argument.
        /// </summary>
        private bool EqualsInner(UnitDefDtoBare other)
        {
            var code = this.Code == other.Code;
            if (!code) return false;
            var name = string.Equals(this.Name, other.Name, StringComparison.Ordinal);
            if (!name) return false;
            var upConverter = this.UpConverter == other.UpConverter;
            if (!upConverter) return false;
            var downConverter = this.DownConverter == other.DownConverter;
            if (!downConverter) return false;
            var isMainUnit = this.IsMainUnit == other.IsMainUnit;
            if (!isMainUnit) return false;
            var isDefaultUnit = this.IsDefaultUnit == other.IsDefaultUnit;
            if (!isDefaultUnit) return false;
            // Prices are the only properties compared with a tolerance; every other comparison
            // here is exact.
            var price = MathUtilities.EqualWithTolerance(this.Price, other.Price, 0.01);
            if (!price) return false;
            var priceBeforeDiscount = MathUtilities.EqualWithTolerance(this.PriceBeforeDiscount, other.PriceBeforeDiscount, 0.01);
            if (!priceBeforeDiscount) return false;
            var isUseFractions = this.IsUseFractions == other.IsUseFractions;
            if (!isUseFractions) return false;
            return true;
        }

        /// <summary>
        /// Produces text such as: new
        /// global::PrinoTec.Shared.Models.Inventory.OnlineStore.UnitDefDtoBare { Code = 3, Name =
        /// "Box", ... }.
        /// </summary>
        public override string ToString() => "new global::" + typeof(UnitDefDtoBare).FullName + " " + ToObjectInitializerString();

        /// <summary>
        /// The reference check short-circuits self-comparison. A null argument or one of another
        /// type fails the pattern match and yields false.
        /// </summary>
        public override bool Equals(object? other)
        {
            if (ReferenceEquals(this, other)) return true;
            return other is UnitDefDtoBare otherObject && this.EqualsInner(otherObject);
        }

        /// <summary>
        /// Price and PriceBeforeDiscount are left out because equality allows them to differ within
        /// the tolerance. Hashing them could give two equal objects different hashes, which would
        /// break dictionaries and sets.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(Code);
            // Ordinal hashing matches the ordinal name comparison in EqualsInner, so equal names
            // always hash alike.
            hash.Add(StringComparer.Ordinal.GetHashCode(Name));
            hash.Add(UpConverter);
            hash.Add(DownConverter);
            hash.Add(IsMainUnit);
            hash.Add(IsDefaultUnit);
            hash.Add(IsUseFractions);
            return hash.ToHashCode();
        }

        /// <summary>
        /// object.Equals treats two nulls as equal and a single null as unequal, and otherwise
        /// calls the overridden Equals(object).
        /// </summary>
        public static bool operator ==(UnitDefDtoBare? left, UnitDefDtoBare? right) => object.Equals(left, right);
        public static bool operator !=(UnitDefDtoBare? left, UnitDefDtoBare? right) => !object.Equals(left, right);

        /// <summary>
        /// Returns a new instance with the same property values. The Name string is shared, which
        /// is harmless because strings are immutable.
        /// </summary>
        public UnitDefDtoBare Clone() => new(this);

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// A null argument gives false. Otherwise the reference shortcut is tried before the
        /// property-by-property comparison.
        /// </summary>
        public bool Equals(UnitDefDtoBare? other) => other is not null && (ReferenceEquals(this, other) || EqualsInner(other));


        #endregion Equals and GetHashCode implementation

        #region Static equals test helpers
        /// <summary>
        /// Key getter using "Code" as selector
        /// </summary>
        public static readonly Func<UnitDefDtoBare, int> KeyGetter = (UnitDefDtoBare unitDef) => unitDef.Code;
        /// <summary>
        /// Comparer using the full equality of both units
        /// </summary>
        public static readonly Func<UnitDefDtoBare, UnitDefDtoBare, bool> EqualityComparer = (UnitDefDtoBare left, UnitDefDtoBare right) => left == right;

        /// <summary>
        /// The resulting code for comparisons tested in Equals()
        /// </summary>
        /// <typeparam name="T">The result type</typeparam>
        /// <param name="propertyName">The property name</param>
        /// <param name="isEqual">Bool that indicates equality of the two values</param>
        /// <param name="thisValue">Value in "this"</param>
        /// <param name="otherValue">Value in "other"</param>
        internal static string CreateEqualsTestDescriptor<T>(string propertyName, bool isEqual, T thisValue, T otherValue) => $"this.{propertyName}={thisValue} {EqualsTestDescriptor(isEqual)} {"other"}.{propertyName}={otherValue}";
        /// <summary>
        /// Supplies the operator for CreateEqualsTestDescriptor, giving text such as "this.Code=3
        /// == other.Code=3" or "this.Code=3 != other.Code=4".
        /// </summary>
        internal static string EqualsTestDescriptor(bool isEqual) => isEqual ? "==" : "!=";

        #endregion Static equals test helpers

    }
}
