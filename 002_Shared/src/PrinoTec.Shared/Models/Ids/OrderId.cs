/*
 * Wraps a 64-bit integer as an order identifier that the factory methods only build from values
 * above zero. The TryCreate overloads take a long, a nullable long or a string and report failure
 * through their return value. The Create overloads call them and throw ArgumentOutOfRangeException
 * on failure. A nested Newtonsoft.Json converter writes the raw number and reads integer, float or
 * string tokens back through the same TryCreate checks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.Ids;

[JsonConverterAttribute(typeof(OrderIdJsonConverter))]
public readonly partial struct OrderId : IEquatable<OrderId>
{
    /// <summary>
    /// Only surrounding whitespace is allowed, with no sign, separators or decimal point, so " 42 "
    /// parses while "+42" and "1,000" fail.
    /// </summary>
    private const NumberStyles IdNumberStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;

    private readonly long _value;

    private OrderId(long value)
    {
        _value = value;
    }

    #region Create

    /// <summary>
    /// Zero and negatives are rejected; for example 0 and -1 give false, while 1 gives true.
    /// </summary>
    public static bool IsValid(long value) => value > 0;
    public static bool IsValid([NotNullWhen(true)] long? value) => value != null && IsValid(value.Value);

    public static bool TryCreate(long value, out OrderId createdId)
    {
        if (IsValid(value))
        {
            createdId = new OrderId(value);
            return true;
        }

        // The default out value wraps 0, which IsValid rejects, so callers must check the return
        // value before using it.
        createdId = default;
        return false;
    }

    public static bool TryCreate([NotNullWhen(true)] long? value, out OrderId createdId)
    {
        if (IsValid(value))
        {
            createdId = new OrderId(value.Value);
            return true;
        }

        createdId = default;
        return false;
    }

    public static bool TryCreate([NotNullWhen(true)] string? value, out OrderId createdId)
    {
        // Invariant culture keeps parsing independent of the thread culture. Text beyond the range
        // of long fails TryParse, and "0" parses but then fails IsValid.
        if (long.TryParse(value, IdNumberStyle, CultureInfo.InvariantCulture, out var parsedValue) && IsValid(parsedValue))
        {
            createdId = new OrderId(parsedValue);
            return true;
        }

        createdId = default;
        return false;
    }

    public static OrderId Create(long value)
    {
        // The exception message is empty; the parameter name and the rejected value identify the
        // failure.
        if (TryCreate(value, out var createdId) == false) throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);

        return createdId;
    }

    public static OrderId Create([AllowNull] long? value)
    {
        if (TryCreate(value, out var createdId) == false) throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);

        return createdId;
    }

    public static OrderId Create([AllowNull] string value)
    {
        if (TryCreate(value, out var createdId) == false) throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);

        return createdId;
    }

    #endregion

    #region Convert

    public long ToInt64() => _value;
    public long FromOrderId() => ToInt64();

    public override bool Equals([AllowNull][NotNullWhen(true)] object other) => other is OrderId id && Equals(id);
    public override int GetHashCode() => _value.GetHashCode();

    /// <summary>
    /// Goes through the explicit string operator, so 42 becomes "42" whatever the current culture
    /// is.
    /// </summary>
    public override string ToString() => (string)this;

    #endregion

    #region Operators

    public static bool operator ==(OrderId left, OrderId right) => left.Equals(right);
    public static bool operator !=(OrderId left, OrderId right) => !left.Equals(right);

    /// <summary>
    /// Widening to long is implicit, but turning an id into a string takes an explicit cast.
    /// </summary>
    public static implicit operator long(OrderId value) => value._value;
    public static explicit operator string(OrderId value) => value._value.ToString(CultureInfo.InvariantCulture);

    #endregion

    #region IEquatable

    public bool Equals(OrderId other) => _value == other._value;

    #endregion

    private sealed class OrderIdJsonConverter
        : JsonConverter
    {
        /// <summary>
        /// A null value is written as the number 0 instead of a JSON null token.
        /// </summary>
        public override void WriteJson(
             [DisallowNull] JsonWriter writer
            , [AllowNull] object? value
            , [DisallowNull] JsonSerializer serializer
        ) => serializer.Serialize(writer, ((OrderId?)value)?._value ?? 0L);

        public override object? ReadJson(
            [DisallowNull] JsonReader reader
            , [DisallowNull] Type objectType
            , [AllowNull] object? existingValue
            , [DisallowNull] JsonSerializer serializer
        )
        {
            // For a nullable target, an invalid or null token becomes null instead of an
            // exception.
            var isNullableId = (objectType == typeof(OrderId?));
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                    // Float tokens go through the same long deserialization as integers, and a
                    // result of zero or below fails validation.
                    if (TryCreate(serializer.Deserialize<long>(reader), out var idFromInteger) == false)
                    {
                        if (isNullableId)
                            return null;
                        throw new InvalidOperationException($"Cannot convert a JSON {reader.TokenType} {reader.Value} token into a {nameof(OrderId)}.");
                    }
                    return idFromInteger;
                case JsonToken.String:
                    // String tokens use the string overload, so a quoted " 7 " becomes id 7 while
                    // "abc" is rejected.
                    if (TryCreate(serializer.Deserialize<string>(reader), out var idFromString) == false)
                    {
                        if (isNullableId)
                            return null;
                        throw new InvalidOperationException($"Cannot convert a JSON {reader.TokenType} {reader.Value} token into a {nameof(OrderId)}.");
                    }
                    return idFromString;
                case JsonToken.Null:
                    if (isNullableId)
                        return null;
                    throw new InvalidOperationException($"Cannot convert a JSON null token into a non-nullable {nameof(OrderId)}.");
                default:
                    // Any other token, such as an object or an array, always fails, even for a
                    // nullable target.
                    throw new InvalidOperationException($"Cannot convert a JSON {reader.TokenType} {reader.Value} token into a {nameof(OrderId)}.");
            }
        }

        /// <summary>
        /// The converter is registered for both the struct and its nullable form, which lets
        /// ReadJson see either type.
        /// </summary>
        public override bool CanConvert([DisallowNull] Type objectType) => objectType == typeof(OrderId) || objectType == typeof(OrderId?);
    }
}
