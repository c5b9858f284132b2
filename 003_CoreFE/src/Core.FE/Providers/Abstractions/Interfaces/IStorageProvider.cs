/*
 * Contract for the raw key-value store beneath StorageManager, which hands it keys already in
 * final storage form. It offers typed get and set by exact key, with an optional expiration on
 * set. It also deletes a single key, reporting the outcome as a bool, deletes everything, and
 * enumerates all stored keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Core.FE.Providers.Abstractions.Interfaces
{
    public interface IStorageProvider
    {
        [return: NotNull]
        Task<T> GetItemAsync<T>
        (
            [DisallowNull]
            [NotNull]
            string key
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

            [AllowNull]
            DateTimeOffset? expiration = default
        );

        [return: NotNull]
        Task<bool> DeleteItemAsync
        (
            [DisallowNull]
            [NotNull]
            string key
        );

        [return: NotNull]
        Task DeleteAllAsync();

        [return: NotNull]
        Task<IEnumerable<string>> GetAllAsync();
    }
}
