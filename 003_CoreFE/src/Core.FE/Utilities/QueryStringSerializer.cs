/*
 * Turns an object's public instance properties into a URL query string. It caches property lists
 * per type, attribute lists per property and anonymous-type checks in concurrent dictionaries that
 * all calls share. Property names are recased by the server manager's CaseStrategy, and values are
 * URL-encoded. SerializeObject joins the resulting name=value pairs with "&".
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
using JetBrains.Annotations;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Core.FE.Utilities
{
    /// <inheritdoc cref="IQueryStringSerializer"/>
    [UsedImplicitly]
    public sealed class QueryStringSerializer : IQueryStringSerializer
    {
        /// <summary>
        /// Holds the filtered property array for each runtime type, computed on the first call for
        /// that type.
        /// </summary>
        [NotNull]
        private readonly ConcurrentDictionary<Type, PropertyInfo[]> _propertyInfosCache = new ConcurrentDictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// Passed to TypeHelpers.IsNonIgnoredProperty as its cache.
        /// </summary>
        [NotNull]
        private readonly ConcurrentDictionary<PropertyInfo, Attribute[]> _propertyAttributesCache = new ConcurrentDictionary<PropertyInfo, Attribute[]>();

        /// <summary>
        /// Anonymous types skip the property filter, so this records which types are anonymous.
        /// </summary>
        [NotNull]
        private readonly ConcurrentDictionary<Type, bool> _isAnonymousTypeCache = new ConcurrentDictionary<Type, bool>();

        [NotNull]
        private readonly IServerManager _serverManager;

        public QueryStringSerializer([DisallowNull] IServerManager serverManager)
        {
            _serverManager = serverManager;
        }

        [return: NotNull]
        private Dictionary<string, string> SerializeObjectToDictionaryInner([AllowNull] object objectToSerialize)
        {
            // A null object yields an empty dictionary, and SerializeObject then returns an empty
            // string.
            var retVal = new Dictionary<string, string>(0);

            if (objectToSerialize is null)
            {
                return retVal;
            }

            // The runtime type is used, not T, so a derived instance passed as its base type
            // serializes the derived properties.
            var type = objectToSerialize.GetType();
            IDictionary<PropertyInfo, object?> propertyInfoValuesDictionary
                = _propertyInfosCache
                    .GetOrAdd(
                        key: type,
                        valueFactory: key =>
                        {
                            IEnumerable<PropertyInfo> properties = key.GetProperties(BindingFlags.Instance
                                                                                     | BindingFlags.Public);
                            // For anonymous types every public property is kept.
                            if (!_isAnonymousTypeCache.GetOrAdd(key, innerKey => TypeHelpers.IsAnonymousType(innerKey)))
                            {
                                properties = properties
                                    .Where(propertyInfo =>
                                               TypeHelpers.IsNonIgnoredProperty(_propertyAttributesCache,
                                                                                propertyInfo));
                            }

                            return properties.ToArray();
                        }
                    )
                    .Select(propertyInfo => new KeyValuePair<PropertyInfo, object?>(propertyInfo, propertyInfo.GetValue(objectToSerialize)))
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // The strategy is read on every call, so a change on the server manager applies to the
            // next serialization. A value not handled here throws.
            Func<string, string> propNameTransformer = _serverManager.CaseStrategy switch
            {
                CaseStrategy.SnakeCase => pName => pName.Underscore(),
                CaseStrategy.CamelCase => pName => pName.Camelize(),
                CaseStrategy.PascalCase => pName => pName.Pascalize(),
                CaseStrategy.KebabCase => pName => pName.Kebaberize(),
                CaseStrategy.UnchangedPascalCase => pName => pName,
                _ => throw new InvalidEnumArgumentException(
                    nameof(_serverManager.CaseStrategy),
                    (int)_serverManager.CaseStrategy,
                    typeof(CaseStrategy)
                )
            };

            // Names are not encoded; values go through HttpUtility.UrlEncode, and null becomes an
            // empty value ("Name="). ToDictionary throws if two properties map to the same
            // transformed name.
            return propertyInfoValuesDictionary.ToDictionary(p => propNameTransformer(p.Key.Name),
                                                             p => p.Value == null ? string.Empty : HttpUtility.UrlEncode(p.Value.ToString()));
        }

        /// <inheritdoc />
        [return: NotNull]
        public string SerializeObject<T>([AllowNull] T objectToSerialize)
        {
            var dictionaryResult = SerializeObjectToDictionaryInner(objectToSerialize);
            // For example, new { Page = 2, Query = "a b" } under UnchangedPascalCase gives
            // "Page=2" and "Query=a+b". Pair order follows the dictionary's enumeration.
            var queryPropertyValuePairs = dictionaryResult.Select(p => $"{p.Key}={p.Value}");
            return string.Join("&", queryPropertyValuePairs);
        }
    }
}
