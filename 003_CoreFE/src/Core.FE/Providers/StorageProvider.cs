/*
 * Stores typed items as key/value entries in Akavache's SQLite-backed UserAccount blob cache. The
 * constructor has to run before any call, because it registers Akavache and initializes SQLite;
 * every method then goes through the static BlobCache.UserAccount, so all instances share one
 * store. Reads turn some failures into a default value and fall back to reading raw JSON bytes,
 * while writes ignore MissingMethodException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Providers.Abstractions.Interfaces;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SQLite;
using SQLitePCL;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Core.FE.Providers
{
    /// <inheritdoc />
    public sealed class StorageProvider : IStorageProvider
    {
        /// <summary>Initializes a new instance of the <see cref="StorageProvider" /> class.</summary>
        /// <param name="applicationManager">The application manager.</param>
        /// <exception cref="ArgumentNullException"><paramref name="applicationManager"/> is <see langword="null"/>.</exception>
        [UsedImplicitly]
        public StorageProvider([DisallowNull][NotNull] IApplicationManager applicationManager)
        {
            if (applicationManager is null) throw new ArgumentNullException(nameof(applicationManager));

            // The cache is registered under the tenant id when there is one, and under the
            // application id otherwise, so each tenant gets its own store name. Batteries_V2.Init
            // is passed in to initialize SQLite.
            Registrations.Start(applicationManager.TenantId ?? applicationManager.Id, Batteries_V2.Init);
        }

        /// <inheritdoc />
        [return: NotNull]
        public async Task<T> GetItemAsync<T>([DisallowNull][NotNull] string key)
        {
            // The catch blocks run in order, so the three specific exception types below never
            // reach the general fallback.
            try
            {
                return await BlobCache.UserAccount.GetObject<T>(key).GetAwaiter();
            }
            catch (KeyNotFoundException)
            {
                // A missing key yields default(T), for example null for reference types or 0 for
                // int, rather than an exception.
                return default!;
            }
            catch (SQLiteException)
            {
                return default!;
            }
            catch (MissingMethodException)
            {
                return default!;
            }
            catch (Exception)
            {
                // For any other exception, two raw keys are tried in turn: first the type's full
                // name joined to the key with "___" (T = System.String and key "user" give
                // "System.String___user"), then the bare key.
                string typeName = typeof(T).FullName;

                try
                {
                    byte[] data = await BlobCache.UserAccount.Get($"{typeName}___{key}").GetAwaiter();
                    string s = Encoding.UTF8.GetString(data);
                    // The stored bytes are read as UTF-8 JSON, trimmed, and deserialized with the
                    // settings from Configuration.
                    return JsonConvert.DeserializeObject<T>(s.Trim(), Configuration.GetJsonSerializerSettings())!;
                }
                catch (Exception)
                {
                }

                try
                {
                    byte[] data = await BlobCache.UserAccount.Get(key).GetAwaiter();
                    string s = Encoding.UTF8.GetString(data);
                    return JsonConvert.DeserializeObject<T>(s.Trim(), Configuration.GetJsonSerializerSettings())!;
                }
                catch (Exception)
                {
                }

                // If both fallbacks fail, their own exceptions are discarded and the original
                // exception is rethrown.
                throw;
            }
        }

        /// <inheritdoc />
        [return: NotNull]
        public async Task SetItemAsync<T>([DisallowNull][NotNull] string key, [DisallowNull][NotNull] T data, [AllowNull] DateTimeOffset? expiration = default)
        {
            try
            {
                // A MissingMethodException is swallowed, so in that case the item is not stored
                // and the caller gets no error.
                await BlobCache.UserAccount.InsertObject(key, data, expiration).GetAwaiter();
            }
            catch (MissingMethodException)
            {
            }
        }

        /// <inheritdoc />
        [return: NotNull]
        public async Task<bool> DeleteItemAsync([DisallowNull][NotNull] string key)
        {
            await BlobCache.UserAccount.Invalidate(key).GetAwaiter();
            // The result is always true once Invalidate completes; any failure surfaces as an
            // exception instead.
            return true;
        }

        /// <inheritdoc />
        [return: NotNull]
        public async Task DeleteAllAsync()
        {
            await BlobCache.UserAccount.InvalidateAll().GetAwaiter();
        }

        /// <inheritdoc />
        [return: NotNull]
        public async Task<IEnumerable<string>> GetAllAsync()
        {
            return await BlobCache.UserAccount.GetAllKeys().GetAwaiter();
        }
    }
}
