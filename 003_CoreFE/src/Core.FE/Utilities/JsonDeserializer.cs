/*
 * Reads JSON from a string or a stream into T with Newtonsoft.Json, matching JSON keys to property
 * names by the server manager's case strategy. One serializer is built lazily for each strategy
 * and kept in a concurrent cache, so a change of strategy picks up another serializer on the next
 * call while older ones stay cached. The shared settings ignore unknown keys, convert dates to
 * local time and read untyped floats as decimal. Blank strings and null streams give default(T)
 * without parsing.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Core.Enums;
using Core.FE.Json;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using HeyRed.Mime;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Core.FE.Utilities;

public sealed class JsonDeserializer : IDeserializer
{
    #region Constructors

    public JsonDeserializer([DisallowNull] IServerManager serverManager)
    {
        _cachedJsonSerializer = new ConcurrentDictionary<CaseStrategy, Newtonsoft.Json.JsonSerializer>();
        _serverManager = serverManager;
        // Looks up the MIME type for the .json extension once; the throwaway file name only
        // carries the extension.
        DeserializationMimeType = MimeTypesMap.GetMimeType("_.json");
    }

    #endregion

    #region Private Methods

    [return: NotNull]
    private JsonSerializerSettings GetJsonSerializerSettings(CaseStrategy caseStrategy)
    {
        JsonSerializerSettings settings = new ();
        DefaultContractResolver contractResolver = new ();

        // The naming strategy maps property names to JSON keys, so with SnakeCase the key
        // "first_name" binds to FirstName.
        contractResolver.NamingStrategy = caseStrategy switch
        {
            CaseStrategy.SnakeCase => new SnakeCaseNamingStrategy(),
            CaseStrategy.CamelCase => new CamelCaseNamingStrategy(),
            CaseStrategy.PascalCase => new PascalCaseNamingStrategy(),
            CaseStrategy.KebabCase => new KebabCaseNamingStrategy(),
            CaseStrategy.NoChange => new NoChangeNamingStrategy(),
            _ => throw new InvalidEnumArgumentException(nameof(_serverManager.CaseStrategy),
                (int)_serverManager.CaseStrategy, typeof(CaseStrategy)),
        };
        settings.ContractResolver = contractResolver;
        // Keys with no matching member are skipped instead of throwing.
        settings.MissingMemberHandling = MissingMemberHandling.Ignore;
        settings.ObjectCreationHandling = ObjectCreationHandling.Auto;
        // Keys such as "$type" or "$id" are not read as metadata.
        settings.MetadataPropertyHandling = MetadataPropertyHandling.Ignore;
        // Lets types whose parameterless constructor is not public be created.
        settings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
        settings.DateParseHandling = DateParseHandling.DateTime;
        // Parsed dates are converted to the local time zone.
        settings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
        settings.DateFormatString = "yyyy-MM-ddTHH:mm:ss";
        // Numbers with a fraction read into object or JToken targets become decimal rather than
        // double, e.g. 0.1 stays exact.
        settings.FloatParseHandling = FloatParseHandling.Decimal;

        return settings;
    }

    /// <summary>
    /// Builds fresh settings each time; it is reached through GetOrAdd, so normally once per
    /// strategy.
    /// </summary>
    [return: NotNull]
    private Newtonsoft.Json.JsonSerializer GetJsonSerializer(CaseStrategy caseStrategy)
        => Newtonsoft.Json.JsonSerializer.Create(GetJsonSerializerSettings(caseStrategy));

    #endregion

    #region Public Properties

    [NotNull]
    public string DeserializationMimeType { get; }

    #endregion

    #region Public Methods

    [return: MaybeNull]
    public T DeserializeObject<T>([AllowNull] string jsonString)
    {
        // Whitespace-only input counts as empty, so "  " gives null for reference types and 0 for
        // int.
        if (string.IsNullOrWhiteSpace(jsonString))
        {
            return default(T);
        }

        // The strategy is read per call, so a change takes effect on the next call.
        Newtonsoft.Json.JsonSerializer serializer =
            _cachedJsonSerializer.GetOrAdd(_serverManager.CaseStrategy, GetJsonSerializer);

        using StringReader stringReader = new (jsonString);
        using JsonTextReader jsonReader = new (stringReader);

        // Malformed JSON throws from Newtonsoft rather than returning default.
        return serializer.Deserialize<T>(jsonReader);
    }

    [return: MaybeNull]
    public T DeserializeObject<T>([AllowNull] Stream jsonStream)
    {
        // Only null is checked here; a non-null stream is always handed to the reader.
        if (jsonStream == null)
        {
            return default(T);
        }

        Newtonsoft.Json.JsonSerializer serializer =
            _cachedJsonSerializer.GetOrAdd(_serverManager.CaseStrategy, GetJsonSerializer);

        using StreamReader streamReader = new (jsonStream);
        using JsonTextReader jsonReader = new (streamReader);

        // Disposing the StreamReader at method end also disposes jsonStream, so callers cannot
        // reuse the stream afterwards.
        return serializer.Deserialize<T>(jsonReader);
    }

    #endregion

    #region Private Fields

    [NotNull]
    private readonly ConcurrentDictionary<CaseStrategy, Newtonsoft.Json.JsonSerializer> _cachedJsonSerializer;

    [NotNull]
    private readonly IServerManager _serverManager;

    #endregion
}
