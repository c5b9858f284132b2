using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.Utilities.Abstractions.Interfaces;
using JetBrains.Annotations;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Core.FE.Managers
{
    /// <summary>
    /// Represents the management of data <b>Key</b> objects.
    /// </summary>
    public sealed class KeyManager : IKeyManager
    {
        private const string UserFolder   = "user";
        private const string LangFolder   = "lang";
        private const string ApiFolder    = "api";
        private const string CustomFolder = "custom";

        [NotNull]
        private readonly IDictionarySerializer _dictionarySerializer;
        [NotNull]
        private readonly ICultureManager _cultureManager;
        [NotNull]
        private readonly IApplicationManager _applicationManager;
        [NotNull]
        private readonly IServerManager _serverManager;
        [NotNull]
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyManager"/> class.
        /// </summary>
        public KeyManager(
            [DisallowNull] IDictionarySerializer dictionarySerializer,
            [DisallowNull] ICultureManager cultureManager,
            [DisallowNull] IApplicationManager applicationManager,
            [DisallowNull] IServerManager serverManager,
            [DisallowNull] ISessionManager sessionManager
        )
        {
            _dictionarySerializer = dictionarySerializer;
            _cultureManager = cultureManager;
            _applicationManager = applicationManager;
            _serverManager = serverManager;
            _sessionManager = sessionManager;
        }

        [MustUseReturnValue("The value returned from this method is irrelevant on its own.")]
        [return: NotNull]
        private async Task<string> GetFolderKeyPrefix([DisallowNull] string folder, bool isMultiLang)
        {
            // The app segment is "{Id}" or "{Id}_{TenantId}". A null TenantId adds nothing, so Id
            // "app" with TenantId "t1" gives "app_t1", and with no tenant just "app".
            var appId = $"{_applicationManager.Id}{(_applicationManager.TenantId is not null ? $"_{_applicationManager.TenantId}" : null)}";
            // The session is read on every call, so the prefix always follows whoever is current
            // and changes after sign-in or sign-out.
            var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
            var (isAnonymousSession, uid) = (session.IsAnonymous, session.Uid);
            // All anonymous sessions share the one "user" folder and so see each other's keys.
            // Signed-in sessions are kept apart by their uid.
            var user = isAnonymousSession ? UserFolder : uid;
            // Single-language keys use the literal "lang" so they stay the same when the culture
            // changes. A two-letter ISO name can never equal it.
            var lang = isMultiLang ? _cultureManager.CurrentCulture.TwoLetterISOLanguageName : LangFolder;

            return $"{appId}/{user}/{lang}/{folder}";
        }

        /// <summary>
        /// Generates a <see langword="string"/> key value matching a generic format
        /// used by the storage in SQLite instances.
        /// </summary>
        /// <param name="folder">The folder where the key belongs to.</param>
        /// <param name="isMultiLang">The value requesting whether the key supports multiple-languages or not.</param>
        /// <param name="key">The target key to generate based on.</param>
        /// <returns>The generated <see langword="string"/> value in the following format:<br/>
        /// "<b>{your-app-id}/{user-folder/uid-folder}/{language-folder/two-char-iso-lang}/{folder}/{key}</b>".</returns>
        /// <example>
        /// <b>app/user/lang/api/UsersController/Get/12345.</b><br/>
        /// <b>app/uid-a1fa65c/en/api/UsersController/Get/12345.</b><br/>
        /// </example>
        [MustUseReturnValue("The value returned from this method is irrelevant on its own.")]
        [return: NotNull]
        private async Task<string> GenerateStorageKey([DisallowNull] string folder, [DisallowNull] string key, bool isMultiLang)
        {
            // The key is appended after one "/" as given and may hold its own "/" segments.
            return $"{await GetFolderKeyPrefix(folder, isMultiLang).ConfigureAwait(false)}/{key}";
        }

        /// <summary>
        /// Calculates a hash value signifying the <paramref name="queryParams"/>.
        /// </summary>
        /// <param name="queryParams">The possibly <see langword="null"/> query parameters.</param>
        /// <returns>The value of the <see cref="int"/> hash result.</returns>
        private int GetQueryParamsTag([AllowNull] object queryParams)
        {
            var dictionary = _dictionarySerializer.SerializeObject(queryParams);

            var hashValueOfQueryParams = 0;

            // NOTE: Sort the keys to ensure ordering, otherwise the IDictionary is unordered (hash bins).
            foreach (var (key, value) in dictionary.OrderBy(kvp => kvp.Key, StringComparer.Ordinal))
            {
                var pair = $"{key}={value}";
                // These tags end up in stored keys, so they must not change between processes.
                // string.GetHashCode is randomized per process on .NET Core.
                var hashValueOfPair = pair.GetDeterministicHashCode();

                // The first pair's hash is taken as is, and each later one is folded in as h * 31
                // + pair, wrapping on overflow. Pairs hashing to 2 then 5 give 2 * 31 + 5 = 67. A
                // running value of 0 is read as "no pair yet", so the next pair's hash is taken
                // unchanged.
                hashValueOfQueryParams = hashValueOfQueryParams is 0
                    ? hashValueOfPair
                    : unchecked((hashValueOfQueryParams * 31) + hashValueOfPair);
            }

            // With no pairs the tag is 0.
            return hashValueOfQueryParams;
        }

        /// <summary>
        /// Checks whether the specified <paramref name="key"/> is a request
        /// <b>Key</b> based on whether it starts with the folder prefix generated
        /// for the given request context.
        /// </summary>
        /// <param name="key">The generated <see langword="string"/> value matching the specified format.</param>
        /// <param name="isMultiLang">Whether the key support multiple-languages or not.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is <see langword="null"/>.</exception>
        public async Task<bool> IsRequestKey([DisallowNull] string key, bool isMultiLang)
        {
            // DisallowNull is only an analyzer hint, so a null can still arrive at run time.
            if (key is null)
                throw new ArgumentNullException(nameof(key));

            // Ordinal comparison makes the match exact and independent of the current culture.
            return key.StartsWith(await GetFolderKeyPrefix(ApiFolder, isMultiLang).ConfigureAwait(false), StringComparison.Ordinal);
        }

        /// <summary>
        /// Checks whether the specified <paramref name="key"/> is a custom
        /// <b>Key</b> based on whether it starts with the folder prefix generated
        /// for the given custom context.
        /// </summary>
        /// <param name="key">The generated <see langword="string"/> value matching the specified format.</param>
        /// <param name="isMultiLang">Whether the key support multiple-languages or not.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is <see langword="null"/>.</exception>
        public async Task<bool> IsCustomKey([DisallowNull] string key, bool isMultiLang)
        {
            if (key is null)
                throw new ArgumentNullException(nameof(key));

            return key.StartsWith(await GetFolderKeyPrefix(CustomFolder, isMultiLang).ConfigureAwait(false), StringComparison.Ordinal);
        }

        /// <summary>
        /// Builds the folder prefix that every request storage-key shares:
        /// <c>{appId}/{user}/{lang}/api</c>.
        /// </summary>
        [MustUseReturnValue("The value returned from this method is irrelevant on its own.")]
        [return: NotNull]
        public Task<string> GetKeyPrefixForRequest(bool isMultiLang)
        {
            return GetFolderKeyPrefix(ApiFolder, isMultiLang);
        }

        /// <summary>
        /// Builds the folder prefix that every custom storage-key shares:
        /// <c>{appId}/{user}/{lang}/custom</c>.
        /// </summary>
        [MustUseReturnValue("The value returned from this method is irrelevant on its own.")]
        [return: NotNull]
        public Task<string> GetKeyPrefixForCustom(bool isMultiLang)
        {
            return GetFolderKeyPrefix(CustomFolder, isMultiLang);
        }

        /// <summary>
        /// Generates a <see langword="string"/> key value matching a generic format
        /// used by the storage in SQLite instances.
        /// </summary>
        /// <param name="apiController">The API controller.</param>
        /// <param name="actionMethod">The action method.</param>
        /// <param name="queryParams">
        /// The possibly <see langword="null"/> collection of query parameters.
        /// These parameters are used on data matching.
        /// </param>
        /// <returns>The generated <see langword="string"/> value in the following format:<br/>
        /// "<b>{your-app-id}/{user-folder/uid-folder}/{language-folder/two-char-iso-lang}/api/{apiPath}/{apiController}/{actionMethod}/{queryParamsHash}</b>".</returns>
        /// <example>
        /// <b>app/user/en/api/UserController/Authenticate/12345.</b><br/>
        /// <b>app/uid-a1fa65c/en/api/api/UserController/Authenticate/12345.</b><br/>
        /// </example>
        /// <exception cref="ArgumentNullException"><paramref name="apiController"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="actionMethod"/> is <see langword="null"/>.</exception>
        [MustUseReturnValue("The value returned from this method is irrelevant on its own.")]
        [return: NotNull]
        public Task<string> GenerateStorageKeyForRequest([DisallowNull] string apiController, [DisallowNull] string actionMethod, [AllowNull] object queryParams = null)
        {
            if (apiController is null)
                throw new ArgumentNullException(nameof(apiController));

            if (actionMethod is null)
                throw new ArgumentNullException(nameof(actionMethod));

            // The tag can be negative, such as "-12345". The invariant culture keeps its text the
            // same under every current culture.
            var queryParamsTag = GetQueryParamsTag(queryParams).ToString(CultureInfo.InvariantCulture);

            // A blank ApiPath is left out so the key doesn't start with an empty "/" segment.
            var key = string.IsNullOrWhiteSpace(_serverManager.ApiPath)
                ? $"{apiController}/{actionMethod}/{queryParamsTag}"
                : $"{_serverManager.ApiPath}/{apiController}/{actionMethod}/{queryParamsTag}";

            // Request keys always sit under the current two-letter language. IsRequestKey and
            // GetKeyPrefixForRequest match them only when isMultiLang is true.
            return GenerateStorageKey(ApiFolder, key, isMultiLang: true);
        }

        /// <summary>
        /// Generates a <see langword="string"/> key value matching a generic format
        /// used by the storage in SQLite instances.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="isMultiLang">Whether the key support multiple-languages or not.</param>
        /// <returns>The generated <see langword="string"/> value in the following format:<br/>
        /// "<b>{your-app-id}/{user-folder/uid-folder}/{language-folder/two-char-iso-lang}/custom/{key}</b>".</returns>
        /// <example>
        /// <b>app/user/lang/custom/settings.</b><br/>
        /// <b>app/uid-a1fa65c/en/custom/settings.</b><br/>
        /// </example>
        [MustUseReturnValue("The value returned from this method is irrelevant on its own.")]
        [return: NotNull]
        public Task<string> GenerateStorageKeyForCustom([DisallowNull] string key, bool isMultiLang)
        {
            return GenerateStorageKey(CustomFolder, key, isMultiLang);
        }
    }
}
