/*
 * Five IServerManager implementations for a test server on port 9005 with API path "test/api";
 * they differ only in where Host comes from. LocalTestAdaptiveServerManager starts with an empty
 * Host and fills it from a directory service in EnsureServerInfoLoaded. The other four preset
 * Host, and their EnsureServerInfoLoaded does nothing. In every class, ServerUrl and ApiUrl are
 * built from Host on first read and kept. Host must therefore hold its final value before either
 * is read, and later assignments do not change them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Enums;
using Core.FE.Events;
using Core.FE.Managers;
using Core.FE.Managers.Abstractions.Interfaces;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace StoreApp.Forms.Managers.GeneralServerManagers
{
    /// <summary>
    /// Host stays empty until EnsureServerInfoLoaded succeeds. Callers must await that method
    /// before reading ServerUrl or ApiUrl, since both derive from Host and are cached.
    /// </summary>
    public class LocalTestAdaptiveServerManager : IServerManager
    {
        /// <summary>
        /// One-permit semaphore that serialises EnsureServerInfoLoaded. A second caller waits for
        /// the first lookup, then sees Host set and returns without a request.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        public string Host { get; set; } = "";

        public string Protocol { get; } = "http";
        public ushort Port { get; } = 9005;
        public string ApiPath { get; } = "test/api";
        public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string>
        {
            { "cm-client", "ONLINESTORE_MOBILE_APP" },
        };

        private Uri _serverUrl;
        private Uri _apiUrl;

        public LocalTestAdaptiveServerManager()
        {
            _semaphore = new SemaphoreSlim(1, 1);
        }


        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ServerUrl
        {
            [return: NotNull]
            get
            {
                // The null check keeps the first Uri built for the life of the object.
                if (_serverUrl is not null)
                    return _serverUrl;

                _serverUrl = new Uri($"{Protocol}://{Host}:{Port}");

                return _serverUrl;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ApiUrl
        {
            [return: NotNull]
            get
            {
                if (_apiUrl is not null)
                    return _apiUrl;

                _apiUrl = string.IsNullOrWhiteSpace(ApiPath)
                    ? ServerUrl
                    : new Uri(ServerUrl, ApiPath);

                return _apiUrl;
            }
        }

        public CaseStrategy CaseStrategy { get; } = CaseStrategy.CamelCase;


        public event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;



        public async Task EnsureServerInfoLoaded()
        {
            // ConfigureAwait(false) throughout lets continuations run off the caller's
            // synchronisation context.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Only an empty or whitespace Host triggers the lookup. Once Host is set, later
                // calls just take and release the semaphore.
                if (string.IsNullOrWhiteSpace(this.Host))
                {
                    using var client = new HttpClient()
                    {
                        BaseAddress = new Uri("http://directory-server.example:9010/")
                    };

                    if (this.ExtraHeaderKeys is not null && this.ExtraHeaderKeys.Count > 0)
                    {
                        foreach (var pair in this.ExtraHeaderKeys)
                        {
                            // Added to the client's default headers so the lookup request carries
                            // them.
                            client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                        }
                    }

                    // The relative path resolves against BaseAddress. DeviceType.Virtual (emulator
                    // or simulator) selects a different CustomerID from a physical device.
                    var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, $"mibemex/api/Server/GetOnlineServerByCustomer?CustomerID=" + (DeviceInfo.DeviceType == DeviceType.Virtual ? "123456788" : "123456789"))).ConfigureAwait(false);


                    // The whole body is read into a string and deserialised into ServerHostResult.
                    // Its OnlineAddress becomes Host.
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var result = JsonConvert.DeserializeObject<ServerHostResult>(json);
                    this.Host = result.OnlineAddress;
                }
            }
            finally
            {
                // Released in finally, so an exception from the request or the JSON step still
                // frees the next waiting caller.
                _semaphore.Release();
            }
        }
    }

    public sealed class LocalTestEmulatorServerManager : IServerManager
    {
        public string Host { get; set; } = "192.168.30.151";

        public string Protocol { get; } = "http";
        public ushort Port { get; } = 9005;
        public string ApiPath { get; } = "test/api";
        public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string> 
        { 
            { "cm-client", "ONLINESTORE_MOBILE_APP" }, 
        };

        private Uri _serverUrl;
        private Uri _apiUrl;


        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ServerUrl
        {
            [return: NotNull]
            get
            {
                if (_serverUrl is not null)
                    return _serverUrl;

                // Built once from whatever Host holds at the first read.
                _serverUrl = new Uri($"{Protocol}://{Host}:{Port}");

                return _serverUrl;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ApiUrl
        {
            [return: NotNull]
            get
            {
                if (_apiUrl is not null)
                    return _apiUrl;

                // Relative ApiPath joins ServerUrl's root "/", ending in /test/api.
                _apiUrl = string.IsNullOrWhiteSpace(ApiPath)
                    ? ServerUrl
                    : new Uri(ServerUrl, ApiPath);

                return _apiUrl;
            }
        }

        public CaseStrategy CaseStrategy { get; } = CaseStrategy.CamelCase;


        public event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;


        /// <summary>
        /// Returns an already completed task so callers can await every manager the same way.
        /// </summary>
        public Task EnsureServerInfoLoaded()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Same as LocalTestEmulatorServerManager apart from the preset Host value.
    /// </summary>
    public class LocalTestMobileServerManager : IServerManager
    {
        public string Host { get; set; } = "192.168.1.161";

        public string Protocol { get; } = "http";
        public ushort Port { get; } = 9005;
        public string ApiPath { get; } = "test/api";
        public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string>
        {
            { "cm-client", "ONLINESTORE_MOBILE_APP" },
        };

        private Uri _serverUrl;
        private Uri _apiUrl;


        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ServerUrl
        {
            [return: NotNull]
            get
            {
                if (_serverUrl is not null)
                    return _serverUrl;

                // Built once from the preset Host unless Host is assigned before the first read.
                _serverUrl = new Uri($"{Protocol}://{Host}:{Port}");

                return _serverUrl;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ApiUrl
        {
            [return: NotNull]
            get
            {
                if (_apiUrl is not null)
                    return _apiUrl;

                _apiUrl = string.IsNullOrWhiteSpace(ApiPath)
                    ? ServerUrl
                    : new Uri(ServerUrl, ApiPath);

                return _apiUrl;
            }
        }

        public CaseStrategy CaseStrategy { get; } = CaseStrategy.CamelCase;


        public event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;


        /// <summary>
        /// No work; completes immediately.
        /// </summary>
        public Task EnsureServerInfoLoaded()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Same shape with an IP literal preset as Host. EnsureServerInfoLoaded does no work.
    /// </summary>
    public class PublicTestIpServerManager : IServerManager
    {
        public string Host { get; set; } = "203.0.113.10";

        public string Protocol { get; } = "http";
        public ushort Port { get; } = 9005;
        public string ApiPath { get; } = "test/api";
        public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string>
        {
            { "cm-client", "ONLINESTORE_MOBILE_APP" },
        };

        private Uri _serverUrl;
        private Uri _apiUrl;


        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ServerUrl
        {
            [return: NotNull]
            get
            {
                if (_serverUrl is not null)
                    return _serverUrl;

                _serverUrl = new Uri($"{Protocol}://{Host}:{Port}");

                return _serverUrl;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ApiUrl
        {
            [return: NotNull]
            get
            {
                if (_apiUrl is not null)
                    return _apiUrl;

                _apiUrl = string.IsNullOrWhiteSpace(ApiPath)
                    ? ServerUrl
                    : new Uri(ServerUrl, ApiPath);

                return _apiUrl;
            }
        }

        public CaseStrategy CaseStrategy { get; } = CaseStrategy.CamelCase;


        public event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;


        public Task EnsureServerInfoLoaded()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Host is preset to the same host name the adaptive managers use as their directory service.
    /// Here it is reached on port 9005 under "test/api" rather than the directory's port 9010.
    /// </summary>
    public class PublicTestServerManager : IServerManager
    {
        public string Host { get; set; } = "directory-server.example";

        public string Protocol { get; } = "http";
        public ushort Port { get; } = 9005;
        public string ApiPath { get; } = "test/api";
        public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string>
        {
            { "cm-client", "ONLINESTORE_MOBILE_APP" },
        };

        private Uri _serverUrl;
        private Uri _apiUrl;


        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ServerUrl
        {
            [return: NotNull]
            get
            {
                if (_serverUrl is not null)
                    return _serverUrl;

                _serverUrl = new Uri($"{Protocol}://{Host}:{Port}");

                return _serverUrl;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public Uri ApiUrl
        {
            [return: NotNull]
            get
            {
                if (_apiUrl is not null)
                    return _apiUrl;

                _apiUrl = string.IsNullOrWhiteSpace(ApiPath)
                    ? ServerUrl
                    : new Uri(ServerUrl, ApiPath);

                return _apiUrl;
            }
        }

        public CaseStrategy CaseStrategy { get; } = CaseStrategy.CamelCase;


        public event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;


        /// <summary>
        /// Nothing to load; completes immediately.
        /// </summary>
        public Task EnsureServerInfoLoaded()
        {
            return Task.CompletedTask;
        }
    }
}
