/*
 * Contract for key-value storage keyed by caller-supplied names. In StorageManager, each key is
 * turned into a custom storage key unless overrideCustomKey is true, which uses the key exactly as
 * given. isMultiLang chooses the language-specific form (the default) or the language-neutral
 * form. DeleteAllAsync and GetAllAsync act only on keys the key manager classifies as custom.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Core.FE.Managers.Abstractions.Interfaces
{
    public interface IStorageManager
    {
        [return: NotNull]
        Task<T> GetItemAsync<T>
        (
            [DisallowNull]
            [NotNull]
            string key,

            bool isMultiLang = true,

            bool overrideCustomKey = false
        );

        [return: NotNull]
        Task SetItemAsync<T>
        (
            [DisallowNull]
            [NotNull]
            string key,

            [DisallowNull]
            [NotNull]
            T data,

            bool isMultiLang = true,

            bool overrideCustomKey = false
        );

        [return: NotNull]
        Task<bool> DeleteItemAsync
        (
            [DisallowNull]
            [NotNull]
            string key,

            bool isMultiLang = true,

            bool overrideCustomKey = false
        );

        [return: NotNull]
        Task DeleteAllAsync(bool isMultiLang = true);

        [return: NotNull]
        Task<IEnumerable<string>> GetAllAsync();
    }
}
