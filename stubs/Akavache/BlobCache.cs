// Stand-in for the Akavache package: an in-memory key-value cache with expiry behind
// the members that Core.FE's StorageProvider calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<byte[]> Get(string key);

        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> InvalidateAll();

        IObservable<IEnumerable<string>> GetAllKeys();
    }

    public static class BlobCache
    {
        /// <summary>
        /// Nothing here reads this name; in Akavache it names the folder where the persistent
        /// caches are written, while this stub's caches stay in memory and are lost when the
        /// process ends.
        /// </summary>
        public static string ApplicationName { get; set; } = "Akavache";

        /// <summary>The user's cache; it lives as long as the process.</summary>
        public static IBlobCache UserAccount { get; set; } = new InMemoryBlobCache();
    }

    /// <summary>Entries are kept with their expiry; an expired entry reads as missing.</summary>
    public sealed class InMemoryBlobCache : IBlobCache
    {
        private readonly ConcurrentDictionary<string, (byte[] Data, DateTimeOffset? Expiration)> _entries = new();

        private bool TryRead(string key, out byte[] data)
        {
            data = null;
            if (!_entries.TryGetValue(key, out var entry))
                return false;
            if (entry.Expiration is { } expiration && expiration <= DateTimeOffset.Now)
            {
                _entries.TryRemove(key, out _);
                return false;
            }
            data = entry.Data;
            return true;
        }

        public IObservable<byte[]> Get(string key) => Observable.Defer(() =>
            TryRead(key, out var data)
                ? Observable.Return(data)
                : Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache.")));

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null) => Observable.Start(() =>
        {
            _entries[key] = (data, absoluteExpiration);
        }, System.Reactive.Concurrency.ImmediateScheduler.Instance);

        public IObservable<Unit> Invalidate(string key) => Observable.Start(() =>
        {
            _entries.TryRemove(key, out _);
        }, System.Reactive.Concurrency.ImmediateScheduler.Instance);

        public IObservable<Unit> InvalidateAll() => Observable.Start(() => _entries.Clear(), System.Reactive.Concurrency.ImmediateScheduler.Instance);

        public IObservable<IEnumerable<string>> GetAllKeys() => Observable.Defer(() =>
            Observable.Return<IEnumerable<string>>(_entries.Keys.Where(key => TryRead(key, out _)).ToArray()));
    }

    /// <summary>Objects are stored as UTF-8 JSON.</summary>
    public static class JsonSerializationMixin
    {
        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key) =>
            blobCache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data)));

        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
            Observable.Defer(() => blobCache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), absoluteExpiration));
    }
}
