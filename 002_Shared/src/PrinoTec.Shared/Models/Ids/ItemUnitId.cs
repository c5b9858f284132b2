using PrinoTec.Shared.Models.Inventory.OnlineStore;
using EnumsNET;
using Newtonsoft.Json;
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using JetBrains.Annotations;

namespace PrinoTec.Shared.Models.Ids;

[JsonConverter(typeof(ItemUnitIdJsonConverter))]
public readonly partial struct ItemUnitId : IEquatable<ItemUnitId>
{
    /// <summary>
    /// Only leading and trailing whitespace is tolerated. " 42 " parses to 42, while "+42", "4.2"
    /// and "1,000" are rejected.
    /// </summary>
    const NumberStyles IdNumberStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
    private readonly int _value;

    /// <summary>
    /// Initialize new ID object from a value.
    /// Use <see cref="IsValid"/> or <see cref="TryCreate"/> when not sure about the validity of <paramref name="value"/>.
    /// </summary>
    /// <param name="value">Integer ID value.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is invalid.</exception>
    public ItemUnitId(int value)
    {
        // Zero and negatives are invalid, which gives a range of 1..int.MaxValue.
        // default(ItemUnitId) holds 0, which IsValid rejects.
        if (value <= 0)
            throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);

        _value = value;
    }

    /// <summary>
    /// Whether the specified value can safely be converted to an ID.
    /// </summary>
    /// <param name="value">Integer ID value.</param>
    /// <returns><see langword="true"/> if the specified value is valid.</returns>
    public static bool IsValid(int value)
    {
        return value > 0;
    }

    /// <summary>
    /// Whether the specified value can safely be converted to an ID.
    /// </summary>
    /// <param name="value">Integer ID value.</param>
    /// <returns><see langword="true"/> if the specified value is valid.</returns>
    public static bool IsValid([NotNullWhen(true)] int? value)
    {
        // Null is invalid.
        return value.HasValue && IsValid(value.Value);
    }

    /// <summary>
    /// Whether the specified value is safely created and set the resulting ID accordingly.
    /// </summary>
    /// <param name="value">Integer ID value.</param>
    /// <param name="createdId">Variable to get the created ID.</param>
    /// <returns><see langword="true"/> if the specified value is valid.</returns>
    public static bool TryCreate(int value, out ItemUnitId createdId)
    {
        if (IsValid(value))
        {
            createdId = new ItemUnitId(value);
            return true;
        }

        createdId = default;
        return false;
    }

    /// <summary>
    /// Whether the specified value is safely created and set the resulting ID accordingly.
    /// </summary>
    /// <param name="value">Integer ID value.</param>
    /// <param name="createdId">Variable to get the created ID.</param>
    /// <returns><see langword="true"/> if the specified value is valid.</returns>
    public static bool TryCreate([NotNullWhen(true)] int? value, out ItemUnitId createdId)
    {
        if (IsValid(value))
        {
            createdId = new ItemUnitId(value.Value);
            return true;
        }

        createdId = default;
        return false;
    }

    /// <summary>
    /// Whether the specified value is safely created and set the resulting ID accordingly.
    /// </summary>
    /// <param name="value">Textual ID value.</param>
    /// <param name="createdId">Variable to get the created ID.</param>
    /// <returns><see langword="true"/> if the specified value is valid.</returns>
    public static bool TryCreate([NotNullWhen(true)] string? value, out ItemUnitId createdId)
    {
        // Text beyond int range, such as "2147483648", fails TryParse and returns false rather
        // than throwing.
        if (int.TryParse(value, IdNumberStyle, CultureInfo.InvariantCulture, out int integerValue) && IsValid(integerValue))
        {
            createdId = new ItemUnitId(integerValue);
            return true;
        }

        createdId = default;
        return false;
    }

    /// <summary>
    /// Create an ID object from a value.
    /// Use <see cref="IsValid"/> or <see cref="TryCreate"/> when not sure about the validity of <paramref name="value"/>.
    /// </summary>
    /// <param name="value">Integer ID value.</param>
    /// <returns>ID for given <paramref name="value"/>.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is invalid.</exception>
    public static ItemUnitId Create(int value)
    {
        if (!TryCreate(value, out var id))
            throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);

        return id;
    }

    /// <summary>
    /// Create an ID object from a value.
    /// Use <see cref="IsValid"/> or <see cref="TryCreate"/> when not sure about the validity of <paramref name="value"/>.
    /// </summary>
    /// <param name="value">Integer ID value.</param>
    /// <returns>ID for given <paramref name="value"/>.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is missing or invalid.</exception>
    public static ItemUnitId Create([AllowNull] int? value)
    {
        // A null value throws ArgumentOutOfRangeException, not ArgumentNullException.
        if (!TryCreate(value, out var id))
            throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);

        return id;
    }

    /// <summary>
    /// Create an ID object from a value.
    /// Use <see cref="IsValid"/> or <see cref="TryCreate"/> when not sure about the validity of <paramref name="value"/>.
    /// </summary>
    /// <param name="value">Textual ID value.</param>
    /// <returns>ID for given <paramref name="value"/>.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is missing or invalid.</exception>
    public static ItemUnitId Create([AllowNull] string value)
    {
        if (!TryCreate(value, out var id))
            throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);

        return id;
    }

    /// <summary>
    /// Decode ID to an <c>int</c> in the range <c>1..2^31-1</c>.
    /// </summary>
    /// <returns>Int32 decoded from this ID.</returns>
    public int ToInt32() => _value;

    /// <summary>
    /// Decode ID to a <c>long</c> in the range <c>1..2^31-1</c>.
    /// </summary>
    /// <returns>Int64 decoded from this ID.</returns>
    public long FromItemUnitId()
    {
        // Widened to long. The range stays 1..int.MaxValue.
        return this.ToInt32();
    }

    /// <summary>
    /// Test whether this ID has the same value as <paramref name="other"/>.
    /// </summary>
    /// <param name="other">Object to compare to.</param>
    /// <returns><see langword="true"/> if <paramref name="other"/> has the same value and is an instance of <see cref="ItemUnitId"/>.</returns>
    public override bool Equals([AllowNull, NotNullWhen(true)] object other)
    {
        if (other is ItemUnitId otherId)
            return Equals(otherId);

        return false;
    }

    /// <summary>
    /// Get hash code for the value of this ID.
    /// </summary>
    /// <returns>Hash code for the value of this ID.</returns>
    public override int GetHashCode()
    {
        // The hash is taken from the int value, matching value equality.
        return _value.GetHashCode();
    }

    /// <summary>
    /// Get textual value of this ID.
    /// </summary>
    /// <returns>Textual value of this ID.</returns>
    public override string ToString() => (string)this;

    public static bool operator ==(ItemUnitId left, ItemUnitId right) => left.Equals(right);
    public static bool operator !=(ItemUnitId left, ItemUnitId right) => !left.Equals(right);

    /// <summary>
    /// Convert ID to an integer value.
    /// </summary>
    /// <param name="value">The ID to convert.</param>
    public static implicit operator int(ItemUnitId value) => value._value;
    /// <summary>
    /// Explicit, unlike the implicit int conversion. Text is culture-invariant, so 1234 gives
    /// "1234" with no group separators.
    /// </summary>
    public static explicit operator string(ItemUnitId value) => value._value.ToString(CultureInfo.InvariantCulture);

    public bool Equals(ItemUnitId other) => _value == other._value;

    #region Json converter implementation
    private sealed class ItemUnitIdJsonConverter : JsonConverter
    {
        public override void WriteJson([DisallowNull] JsonWriter writer, [AllowNull] object value, [DisallowNull] JsonSerializer serializer)
        {
            // A null ItemUnitId? is written as 0 rather than JSON null. On reading, 0 is invalid,
            // so it comes back as null for a nullable target and throws for a non-nullable one.
            serializer.Serialize(writer, ((ItemUnitId?)value)?._value ?? 0);
        }

        public override object? ReadJson([DisallowNull] JsonReader reader, [DisallowNull] Type objectType, [AllowNull] object existingValue, [DisallowNull] JsonSerializer serializer)
        {
            // Nullable targets turn invalid values into null. Non-nullable targets throw instead.
            bool isNullable  = objectType == typeof(ItemUnitId?);
            switch (reader.TokenType)
            {
                // Integer and float tokens both take the int path, then go through the same
                // positivity check.
                case JsonToken.Integer:
                case JsonToken.Float:
                    var rawIntegerValue = serializer.Deserialize<int>(reader);
                    if(!ItemUnitId.TryCreate(rawIntegerValue, out var integerItemUnitId))
                        if (isNullable)
                            return null;
                        else
                            throw new InvalidOperationException($"Cannot convert a JSON {reader.TokenType} {reader.Value} token into a {nameof(ItemUnitId)}.");
                    return integerItemUnitId;
                // Quoted numbers are accepted using the same whitespace-only number style: "7" and
                // " 7 " both work.
                case JsonToken.String:
                    var rawValue = serializer.Deserialize<string>(reader);
                    if(!ItemUnitId.TryCreate(rawValue, out var itemUnitId))
                        if (isNullable)
                            return null;
                        else
                            throw new InvalidOperationException($"Cannot convert a JSON {reader.TokenType} {reader.Value} token into a {nameof(ItemUnitId)}.");
                    return itemUnitId;
                case JsonToken.Null:
                    if (!isNullable)
                        throw new InvalidOperationException($"Cannot convert a JSON null token into a non-nullable {nameof(ItemUnitId)}.");
                    return null;
                // Any other token (bool, object, array, ...) throws, even for a nullable target.
                default:
                    throw new InvalidOperationException($"Cannot convert a JSON {reader.TokenType} {reader.Value} token into a {nameof(ItemUnitId)}.");
            }
        }

        public override bool CanConvert([DisallowNull] Type objectType) => objectType == typeof(ItemUnitId) || objectType == typeof(ItemUnitId?);
    }
    #endregion Json converter implementation
}
