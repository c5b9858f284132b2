using PrinoTec.Shared.Models.Inventory.OnlineStore;
using EnumsNET;
using Newtonsoft.Json;
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using JetBrains.Annotations;

namespace PrinoTec.Shared.Models.Ids;

/// <summary>
/// Serialized as a bare JSON string rather than an object.
/// </summary>
[JsonConverter(typeof(ItemIdJsonConverter))]
public readonly struct ItemId : IEquatable<ItemId>
{
    /// <summary>
    /// default(ItemId) bypasses the constructor and holds null. Only constructed instances are
    /// guaranteed non-blank.
    /// </summary>
    private readonly string _value;

    /// <summary>
    /// Initialize new ID object from a value.
    /// Use <see cref="IsValid"/> or <see cref="TryCreate"/> when not sure about the validity of <paramref name="value"/>.
    /// </summary>
    /// <param name="value">Textual ID value.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is invalid.</exception>
    public ItemId(string value)
    {
        // Whitespace-only values are rejected. Valid values are stored untrimmed, so " A" and "A"
        // are distinct IDs.
        if (!IsValid(value))
            throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);

        _value = value;
    }

    /// <summary>
    /// Whether the specified value can safely be converted to an ID.
    /// </summary>
    /// <param name="value">Textual ID value.</param>
    /// <returns><see langword="true"/> if the specified value is valid.</returns>
    public static bool IsValid([NotNullWhen(true)] string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Whether the specified value is safely created and set the resulting ID accordingly.
    /// </summary>
    /// <param name="value">Textual ID value.</param>
    /// <param name="createdId">Variable to get the created ID.</param>
    /// <returns><see langword="true"/> if the specified value is valid.</returns>
    public static bool TryCreate([NotNullWhen(true)] string? value, out ItemId createdId)
    {
        if (IsValid(value))
        {
            createdId = new ItemId(value);
            return true;
        }

        createdId = default;
        return false;
    }

    /// <summary>
    /// Create an ID object from a value.
    /// Use <see cref="IsValid"/> or <see cref="TryCreate"/> when not sure about the validity of <paramref name="value"/>.
    /// </summary>
    /// <param name="value">Textual ID value.</param>
    /// <returns>ID for given <paramref name="value"/> or <see langword="null"/> for <em>missing or invalid</em> values.</returns>
    public static ItemId? Create([AllowNull] string value)
    {
        // Unlike the constructor, missing or blank input yields null instead of an exception.
        if (!IsValid(value))
            return null;

        return new ItemId(value);
    }

    /// <summary>
    /// Test whether this ID has the same value as <paramref name="other"/>.
    /// </summary>
    /// <param name="other">Object to compare to.</param>
    /// <returns><see langword="true"/> if <paramref name="other"/> has the same value and is an instance of <see cref="ItemId"/>.</returns>
    public override bool Equals([AllowNull, NotNullWhen(true)] object other)
    {
        if (other is ItemId otherId)
            return Equals(otherId);

        return false;
    }

    /// <summary>
    /// Get hash code for the value of this ID.
    /// </summary>
    /// <returns>Hash code for the value of this ID.</returns>
    public override int GetHashCode()
    {
        // An ordinal hash matches the ordinal string == used in Equals.
        return _value.GetHashCode(StringComparison.Ordinal);
    }

    /// <summary>
    /// Get textual value of this ID.
    /// </summary>
    /// <returns>Textual value of this ID.</returns>
    public override string ToString() => _value;

    public static bool operator ==(ItemId left, ItemId right) => left.Equals(right);
    public static bool operator !=(ItemId left, ItemId right) => !left.Equals(right);

    /// <summary>
    /// Convert ID to a textual value.
    /// </summary>
    /// <param name="value">The ID to serialize as textual value.</param>
    public static implicit operator string(ItemId value) => value._value.ToString(CultureInfo.InvariantCulture);

    public bool Equals(ItemId other) => _value == other._value;

    #region Json converter implementation
    private sealed class ItemIdJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // A null ItemId? is written as a JSON null.
            serializer.Serialize(writer, ((ItemId?)value)?._value);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // A JSON null is accepted only when the target is ItemId?. A non-nullable target
            // throws.
            if (reader.TokenType == JsonToken.Null)
            {
                if (objectType == typeof(ItemId?))
                    return null;

                throw new InvalidOperationException($"Cannot convert a JSON null token into a non-nullable {nameof(ItemId)}.");
            }

            var rawValue = serializer.Deserialize<string>(reader);
            // A blank string fails TryCreate and throws, even for a nullable target.
            if (!ItemId.TryCreate(rawValue, out var id))
                throw new InvalidOperationException($"Cannot convert a JSON {reader.Value} token into a {nameof(ItemId)}.");

            return id;
        }

        /// <summary>
        /// Covers both ItemId and ItemId?, so a nullable property also goes through this converter.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(ItemId) || objectType == typeof(ItemId?);
    }
    #endregion Json converter implementation
}
