/*
 * Builds a PushNotification from a loosely typed key/value payload and falls back to a default
 * notification built in the constructor from the application name. Create copies the payload into
 * a case-insensitive dictionary. It then reads each known field through TryGetNonEmptyValue,
 * trying alias keys in priority order and recording which keys it used. Last, it merges the
 * deserialized "extra_params" entries with every key it did not use into ExtraParams. A null
 * payload returns the shared default instance itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.Utilities.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using JetBrains.Annotations;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Core.FE.Utilities
{
    /// <inheritdoc cref="IPushNotificationFactory"/>
    [UsedImplicitly]
    public sealed class PushNotificationFactory : IPushNotificationFactory
    {
        /// <summary>
        /// Used only to turn the "extra_params" value into a dictionary.
        /// </summary>
        [NotNull]
        private readonly IDeserializer _deserializer;

        /// <summary>
        /// Holds an empty Code, the application name as Title and Body, Type "TXT", Alert false and
        /// Silent true. Create returns it as is for a null payload, so every such call shares this
        /// one instance. Its fields are also the fallbacks when a single key is missing.
        /// </summary>
        [NotNull]
        private readonly PushNotification _defaultPushNotification;

        public PushNotificationFactory([DisallowNull] IDeserializer deserializer,
                                       [DisallowNull] IApplicationManager applicationManager)
        {
            // applicationManager is dereferenced right away to build the default notification, so
            // it is checked before use.
            if (applicationManager is null)
                throw new ArgumentNullException(nameof(applicationManager));

            _deserializer = deserializer;
            _defaultPushNotification = new PushNotification
            {
                Code = string.Empty,
                Title = applicationManager.Name,
                Body = applicationManager.Name,
                Type = "TXT",
                Alert = false,
                Silent = true,
                ExtraParams = new Dictionary<string, string>(0, StringComparer.InvariantCultureIgnoreCase)
            };
        }

        /// <summary>
        /// Tries to get a non empty value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if we could get a non empty value, <c>false</c> otherwise.</returns>
        private static bool TryGetNonEmptyValue([DisallowNull] IDictionary<string, object?> data,
                                                [NotNull] string key,
                                                [MaybeNull, NotNullWhen(true)] out string? value)
        {
            // Only string values count, because `as string` gives null for anything else. A boxed
            // bool true or an int 1 under "alert" is therefore treated as absent, just like a
            // whitespace-only string.
            if (data.TryGetValue(key, out object? tmpValue) && !string.IsNullOrWhiteSpace(tmpValue as string))
            {
                // The value is returned untrimmed; callers trim it.
                value = tmpValue.ToString();
                return true;
            }

            value = default;
            return false;
        }

        /// <inheritdoc/>
        [return: NotNull]
        public PushNotification Create([AllowNull] IDictionary<string, object?>? data)
        {
            if (data is null)
            {
                return _defaultPushNotification;
            }

            // The copy makes lookups ignore case, so "Title" matches "title". ToDictionary throws
            // if two keys differ only by case, for example "Body" and "body".
            data = data.ToDictionary(x => x.Key, x => x.Value, StringComparer.InvariantCultureIgnoreCase);

            // Collects the key names read for the fields below; restData leaves out keys found in
            // this set.
            var usedProps = new HashSet<string>();

            string code;
            if (TryGetNonEmptyValue(data, "code", out string? tmpCode))
            {
                code = tmpCode.Trim();
                usedProps.Add("code");
            }
            else
            {
                code = _defaultPushNotification.Code;
            }

            string title;
            if (TryGetNonEmptyValue(data, "title", out string? tmpTitle))
            {
                title = tmpTitle.Trim();
                usedProps.Add("title");
            }
            else
            {
                title = _defaultPushNotification.Title;
            }

            string body;
            // The aliases are tried in the order body, msg, message, and only the first non-blank
            // one is used. With both "body" and "msg" present, "msg" is not marked as used and
            // ends up in ExtraParams.
            if (TryGetNonEmptyValue(data, "body", out string? tmpBody))
            {
                body = tmpBody.Trim();
                usedProps.Add("body");
            }
            else if (TryGetNonEmptyValue(data, "msg", out string? tmpMsg))
            {
                body = tmpMsg.Trim();
                usedProps.Add("msg");
            }
            else if (TryGetNonEmptyValue(data, "message", out string? tmpMessage))
            {
                body = tmpMessage.Trim();
                usedProps.Add("message");
            }
            else
            {
                body = _defaultPushNotification.Body;
            }

            string type;
            // "type" takes precedence over "type_id".
            if (TryGetNonEmptyValue(data, "type", out string? tmpType))
            {
                type = tmpType.Trim();
                usedProps.Add("type");
            }
            else if (TryGetNonEmptyValue(data, "type_id", out string? tmpTypeId))
            {
                type = tmpTypeId.Trim();
                usedProps.Add("type_id");
            }
            else
            {
                type = _defaultPushNotification.Type;
            }

            bool alert;
            if (TryGetNonEmptyValue(data, "alert", out string? tmpAlert))
            {
                usedProps.Add("alert");
                tmpAlert = tmpAlert.Trim();
                // Alert is true only for "true" or "1", ignoring case. Any other text, such as
                // "yes", gives false.
                alert = string.Equals("true", tmpAlert, StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals("1", tmpAlert, StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                alert = _defaultPushNotification.Alert;
            }

            bool silent;
            if (TryGetNonEmptyValue(data, "silent", out string? tmpSilent))
            {
                usedProps.Add("silent");
                tmpSilent = tmpSilent.Trim();
                // Silent is the inverse rule: it is true unless the value is "false" or "0". Both
                // "yes" and "no" give true. "is_silent" is read only when "silent" is missing or
                // blank.
                silent = !string.Equals("false", tmpSilent, StringComparison.InvariantCultureIgnoreCase)
                    && !string.Equals("0", tmpSilent, StringComparison.InvariantCultureIgnoreCase);
            }
            else if (TryGetNonEmptyValue(data, "is_silent", out string? tmpIsSilent))
            {
                usedProps.Add("is_silent");
                tmpIsSilent = tmpIsSilent.Trim();
                silent = !string.Equals("false", tmpIsSilent, StringComparison.InvariantCultureIgnoreCase)
                    && !string.Equals("0", tmpIsSilent, StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                silent = _defaultPushNotification.Silent;
            }

            IDictionary<string, object?> extraParams;
            // Unlike the fields above, any non-null value whose ToString is non-blank is passed to
            // the deserializer. Any exception it throws is swallowed, and an empty dictionary is
            // used instead.
            if (data.TryGetValue("extra_params", out object? tmpExtraParams)
                && !string.IsNullOrWhiteSpace(tmpExtraParams?.ToString()))
            {
                try
                {
                    extraParams = _deserializer.DeserializeObject<IDictionary<string, object?>>(tmpExtraParams.ToString());
                }
                catch (Exception)
                {
                    extraParams = new Dictionary<string, object?>(0, StringComparer.InvariantCultureIgnoreCase);
                }
            }
            else
            {
                extraParams = new Dictionary<string, object?>(0, StringComparer.InvariantCultureIgnoreCase);
            }

            // "extra_params" is never added to usedProps, so it is removed here by name to keep
            // the raw value out of ExtraParams.
            var restData = data
                .Where(kvp => !usedProps.Contains(kvp.Key)
                    && !string.Equals(kvp.Key, "extra_params", StringComparison.InvariantCultureIgnoreCase))
                .ToDictionary(x => x.Key, x => x.Value, StringComparer.InvariantCultureIgnoreCase);
            // extraParams comes first and restData last, so within each case-insensitive group the
            // top-level value wins. For example, extra_params {"id":"1"} with a top-level "ID":"2"
            // gives key "id" with value "2". Null values are dropped, and the others are stored as
            // their ToString text.
            var combinedExtraParams = extraParams
                .Concat(restData)
                .Where(kvp => kvp.Value != null)
                .GroupBy(x => x.Key, StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Last().Value!.ToString()!, StringComparer.InvariantCultureIgnoreCase);

            // A new instance is built on each non-null call, unlike the shared default.
            return new PushNotification
            {
                Code = code,
                Title = title,
                Body = body,
                Type = type,
                Alert = alert,
                Silent = silent,
                ExtraParams = combinedExtraParams
            };
        }
    }
}
