/*
 * Serializes objects to JSON text with Newtonsoft.Json, naming properties by the case strategy the
 * server manager reports at each call. One configured Newtonsoft serializer is built per case
 * strategy on first use and cached in a concurrent dictionary, so later calls with the same
 * strategy reuse it. A null argument yields an empty JSON object rather than the literal null.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using Core.Enums;
using Core.FE.Json;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using HeyRed.Mime;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Core.FE.Utilities;

public sealed class JsonSerializer : ISerializer
{
    #region Constructors

    public JsonSerializer([DisallowNull] IServerManager serverManager)
    {
        _cachedJsonSerializer = new ConcurrentDictionary<CaseStrategy, Newtonsoft.Json.JsonSerializer>();
        _serverManager = serverManager;
        // The MIME type is looked up from a dummy file name ending in .json.
        SerializationMimeType = MimeTypesMap.GetMimeType("_.json");
    }

    #endregion

    #region Private Fields

    private const string EmptyJsonObject = "{}";

    #endregion

    #region Private Methods

    [return: NotNull]
    private JsonSerializerSettings GetJsonSerializerSettings(CaseStrategy caseStrategy)
    {
        JsonSerializerSettings settings = new ();
        DefaultContractResolver contractResolver = new ();

        // Any value outside the five handled members throws InvalidEnumArgumentException, which
        // reaches the caller of SerializeObject.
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
        // Cyclic object graphs throw instead of being silently truncated, and no $id, $ref or
        // $type metadata is written.
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Error;
        settings.PreserveReferencesHandling = PreserveReferencesHandling.None;
        settings.TypeNameHandling = TypeNameHandling.None;
        settings.TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple;
        // Dates are converted to local time and written to whole seconds with no zone offset.
        settings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
        settings.DateFormatString = "yyyy-MM-ddTHH:mm:ss";
        // NaN and infinity are written as the property type's default, such as 0.0 for double or
        // null for a nullable double.
        settings.FloatFormatHandling = FloatFormatHandling.DefaultValue;

        return settings;
    }

    [return: NotNull]
    private Newtonsoft.Json.JsonSerializer GetJsonSerializer(CaseStrategy caseStrategy)
        => Newtonsoft.Json.JsonSerializer.Create(GetJsonSerializerSettings(caseStrategy));

    #endregion

    #region Public Properties

    [NotNull]
    public string SerializationMimeType { get; }

    #endregion

    #region Public Methods

    [return: NotNull]
    public string SerializeObject<T>([AllowNull] T objectToSerialize)
    {
        if (objectToSerialize is null)
        {
            return EmptyJsonObject;
        }

        // Under concurrent first use the factory may run more than once, but only one serializer
        // is stored per strategy.
        Newtonsoft.Json.JsonSerializer serializer =
            _cachedJsonSerializer.GetOrAdd(_serverManager.CaseStrategy, GetJsonSerializer);
        StringBuilder sb = new (256);
        StringWriter sw = new (sb, CultureInfo.InvariantCulture);

        using (JsonTextWriter jsonWriter = new (sw))
        {
            jsonWriter.Formatting = serializer.Formatting;
            // Passing typeof(T) makes the declared type, not only the runtime type, the root
            // contract.
            serializer.Serialize(jsonWriter, objectToSerialize, typeof(T));
        }

        // Disposing the JSON writer closes the StringWriter, but its buffered text is still
        // readable here.
        return sw.ToString();
    }

    #endregion

    #region Private Fields

    [NotNull]
    private readonly ConcurrentDictionary<CaseStrategy, Newtonsoft.Json.JsonSerializer> _cachedJsonSerializer;

    [NotNull]
    private readonly IServerManager _serverManager;

    #endregion
}
