/*
 * Contract for building and recognising storage keys of two kinds. Request keys are generated from
 * an API controller, an action and optional query parameters. Custom keys are generated from a
 * caller's key. The prefix getters and custom-key methods take an isMultiLang flag to choose the
 * language-specific or language-neutral form. StorageManager maps caller keys through
 * GenerateStorageKeyForCustom and uses IsCustomKey to pick its own entries out of the provider's
 * key list.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.Enums;
using Core.FE.Models;

namespace Core.FE.Managers.Abstractions.Interfaces
{
    public interface IKeyManager
    {
        [return: NotNull]
        Task<bool> IsRequestKey
        (
            [DisallowNull]
            [NotNull]
            string key,

            bool isMultiLang
        );

        [return: NotNull]
        Task<bool> IsCustomKey
        (
            [DisallowNull]
            [NotNull]
            string key,

            bool isMultiLang
        );

        [return: NotNull]
        Task<string> GetKeyPrefixForRequest(bool isMultiLang);

        [return: NotNull]
        Task<string> GetKeyPrefixForCustom(bool isMultiLang);

        [return: NotNull]
        Task<string> GenerateStorageKeyForRequest
        (
            [DisallowNull]
            [NotNull]
            string apiController,

            [DisallowNull]
            [NotNull]
            string actionMethod,

            [AllowNull]
            object queryParams = default
        );

        [return: NotNull]
        Task<string> GenerateStorageKeyForCustom
        (
            [DisallowNull]
            [NotNull]
            string key,

            bool isMultiLang
        );
    }
}
