/*
 * Storage facade that turns caller keys into custom storage keys through IKeyManager and then
 * delegates reads, writes and deletes to IStorageProvider. Get, set and delete share one pattern:
 * unless overrideCustomKey is true, the key is replaced by the generated custom key before the
 * provider is called. DeleteAllAsync and GetAllAsync list every key in the provider, ask the key
 * manager which ones are custom, and act only on those. Entries stored under other key schemes are
 * therefore left untouched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Providers.Abstractions.Interfaces;

namespace Core.FE.Managers
{
    public sealed class StorageManager : IStorageManager
    {
        [DisallowNull]
        [NotNull]
        private readonly IKeyManager _keyManager;

        [DisallowNull]
        [NotNull]
        private readonly IStorageProvider _storageProvider;

        public StorageManager
        (
            [DisallowNull]
            [NotNull]
            IKeyManager keyManager,

            [DisallowNull]
            [NotNull]
            IStorageProvider storageProvider
        )
        {
            _keyManager = keyManager;
            _storageProvider = storageProvider;
        }

        #region Interface Implementations
        [return: NotNull]
        public async Task<T> GetItemAsync<T>
        (
            [DisallowNull]
            [NotNull]
            string key,

            bool isMultiLang = true,

            bool overrideCustomKey = false
        )
        {
            // Keys returned by GetAllAsync are already full storage keys, so pass
            // overrideCustomKey true when reusing them; otherwise they would go through
            // GenerateStorageKeyForCustom a second time.
            if (!overrideCustomKey)
            {
                key = await _keyManager.GenerateStorageKeyForCustom(key, isMultiLang).ConfigureAwait(false);
            }

            return await _storageProvider.GetItemAsync<T>(key).ConfigureAwait(false);
        }

        [return: NotNull]
        public async Task SetItemAsync<T>
        (
            [DisallowNull]
            [NotNull]
            string key,

            [DisallowNull]
            [NotNull]
            T data,

            bool isMultiLang = true,

            bool overrideCustomKey = false
        )
        {
            if (!overrideCustomKey)
            {
                key = await _keyManager.GenerateStorageKeyForCustom(key, isMultiLang).ConfigureAwait(false);
            }

            // No expiration is passed, so the provider's default of null applies to every item
            // written here.
            await _storageProvider.SetItemAsync(key, data).ConfigureAwait(false);
        }

        [return: NotNull]
        public async Task<bool> DeleteItemAsync
        (
            [DisallowNull]
            [NotNull]
            string key,

            bool isMultiLang = true,

            bool overrideCustomKey = false
        )
        {
            if (!overrideCustomKey)
            {
                key = await _keyManager.GenerateStorageKeyForCustom(key, isMultiLang).ConfigureAwait(false);
            }

            return await _storageProvider.DeleteItemAsync(key).ConfigureAwait(false);
        }

        [return: NotNull]
        public async Task DeleteAllAsync(bool isMultiLang = true)
        {
            // ToArray fixes the key order, so the classification results below can be matched to
            // keys by index.
            var allStorageKeys = (await _storageProvider.GetAllAsync().ConfigureAwait(false)).ToArray();
            // Classifies all keys concurrently; Task.WhenAll returns results in input order, so
            // keysTypes[i] belongs to allStorageKeys[i].
            var keysTypes = await Task.WhenAll(allStorageKeys.Select(key => _keyManager.IsCustomKey(key, isMultiLang))).ConfigureAwait(false);

            // Deletes only the keys that are custom for the requested isMultiLang form, in
            // parallel, and discards each delete's bool result. For example, with keys a (custom)
            // and b (not), only a is removed.
            await Task.WhenAll
            (
                allStorageKeys.Where((_, i) => keysTypes[i])
                              .Select(_storageProvider.DeleteItemAsync)
                              .ToArray()
            ).ConfigureAwait(false);
        }

        [return: NotNull]
        public async Task<IEnumerable<string>> GetAllAsync()
        {
            var allStorageKeys = (await _storageProvider.GetAllAsync().ConfigureAwait(false)).ToArray();
            // A key counts as custom if either the language-specific or the language-neutral check
            // accepts it, hence two passes.
            var keysTypesMulti = await Task.WhenAll(allStorageKeys.Select(key => _keyManager.IsCustomKey(key, true))).ConfigureAwait(false);
            var keysTypesNonMulti = await Task.WhenAll(allStorageKeys.Select(key => _keyManager.IsCustomKey(key, false))).ConfigureAwait(false);

            // For example, keys [a, b, c] with language-specific results [true, false, false] and
            // language-neutral results [false, false, true] yield [a, c].
            return allStorageKeys.Where((_, i) => keysTypesMulti[i] || keysTypesNonMulti[i]).ToArray();
        }
        #endregion
    }
}
