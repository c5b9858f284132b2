/*
 * Turns any object into a flat map from property name to URL-encoded string value, for use as form
 * or query data. It reads the public instance properties of the object's runtime type by
 * reflection and caches them per type, so later calls for the same type only read values. Names
 * are rewritten by the server manager's current case strategy, which is read on every call. A null
 * object gives an empty map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Web;
using Core.Enums;
using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;

namespace Core.FE.Utilities;

public sealed class DictionarySerializer : IDictionarySerializer
{
    #region Constructors

    public DictionarySerializer([DisallowNull] IServerManager serverManager)
    {
        _propertyInfosCache = new ConcurrentDictionary<Type, PropertyInfo[]>();
        _propertyAttributesCache = new ConcurrentDictionary<PropertyInfo, Attribute[]>();
        _isAnonymousTypeCache = new ConcurrentDictionary<Type, bool>();
        _serverManager = serverManager;
    }

    #endregion

    #region Private Methods

    [return: NotNull]
    private Dictionary<string, string> SerializeObjectToDictionaryInner<T>([AllowNull] T objectToSerialize)
    {
        // Capacity 0 because this instance is only returned as-is for null input.
        Dictionary<string, string> jsonResult = new (0);

        if (objectToSerialize == null)
        {
            return jsonResult;
        }

        // GetType uses the runtime type, not T, so a derived object passed as its base type still
        // yields all of its own properties.
        Type typeToSerialize = objectToSerialize.GetType();
        // The property list is built once per type and shared by all calls; only the Select step
        // runs per call, reading values from this particular object.
        IDictionary<PropertyInfo, object?> serializationData = _propertyInfosCache
            .GetOrAdd(typeToSerialize, key =>
            {
                IEnumerable<PropertyInfo> properties =
                    key.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                // Anonymous types keep every public property; other types go through the ignore
                // filter, which reads attributes through the shared attribute cache.
                if (!_isAnonymousTypeCache.GetOrAdd(key, innerKey => TypeHelpers.IsAnonymousType(innerKey)))
                {
                    properties = properties.Where(propertyInfo =>
                        TypeHelpers.IsNonIgnoredProperty(_propertyAttributesCache, propertyInfo));
                }

                // ToArray fixes the filtered list, so the lazy Where is not rerun on each later
                // read of the cached entry.
                return properties.ToArray();
            })
            .Select(propertyInfo => new KeyValuePair<PropertyInfo, object?>(propertyInfo,
                propertyInfo.GetValue(objectToSerialize)))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        // An unknown enum value throws here, before any names are produced.
        Func<string, string> propNameTransformer = _serverManager.CaseStrategy switch
        {
            CaseStrategy.SnakeCase => pName => pName.Underscore(),
            CaseStrategy.CamelCase => pName => pName.Camelize(),
            CaseStrategy.PascalCase => pName => pName.Pascalize(),
            CaseStrategy.KebabCase => pName => pName.Kebaberize(),
            CaseStrategy.NoChange => pName => pName,
            _ => throw new InvalidEnumArgumentException(nameof(_serverManager.CaseStrategy),
                (int)_serverManager.CaseStrategy, typeof(CaseStrategy)),
        };

        // A null value becomes an empty string; otherwise ToString is URL-encoded, so "a b&c"
        // becomes "a+b%26c". If two properties transform to the same name, ToDictionary throws
        // ArgumentException.
        return serializationData.ToDictionary(
            p => propNameTransformer.Invoke(p.Key.Name),
            p => p.Value == null ? string.Empty : HttpUtility.UrlEncode(p.Value.ToString()));
    }

    #endregion

    #region Public Methods

    [return: NotNull]
    public IDictionary<string, string> SerializeObject<T>([AllowNull] T objectToSerialize)
        => SerializeObjectToDictionaryInner(objectToSerialize);

    #endregion

    #region Private Fields

    [NotNull]
    private readonly ConcurrentDictionary<Type, PropertyInfo[]> _propertyInfosCache;

    /// <summary>
    /// Passed into the ignore filter, which fills it; it lives as long as this serializer.
    /// </summary>
    [NotNull]
    private readonly ConcurrentDictionary<PropertyInfo, Attribute[]> _propertyAttributesCache;

    [NotNull]
    private readonly ConcurrentDictionary<Type, bool> _isAnonymousTypeCache;

    [NotNull]
    private readonly IServerManager _serverManager;

    #endregion
}
