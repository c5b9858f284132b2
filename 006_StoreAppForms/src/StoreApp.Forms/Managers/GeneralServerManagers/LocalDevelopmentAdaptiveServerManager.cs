/*
 * Resolves a development server address at run time. Host starts empty. EnsureServerInfoLoaded
 * asks a fixed directory service for the customer's online address and stores it in Host.
 * ServerUrl and ApiUrl are then built from Host, port 9008 and "test/api". Both are cached on
 * first read, so EnsureServerInfoLoaded must finish before either is read, and a later change to
 * Host does not reach them.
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
    public sealed class LocalDevelopmentAdaptiveServerManager : IServerManager
    {
        /// <summary>
        /// One-permit semaphore that admits one caller at a time to EnsureServerInfoLoaded.
        /// Concurrent callers therefore trigger a single directory request; the rest wait and then
        /// find Host filled.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        public string Host { get; set; } = "";

        public string Protocol { get; } = "http";
        public ushort Port { get; } = 9008;
        public string ApiPath { get; } = "test/api";
        public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string>
        {
            { "cm-client", "ONLINESTORE_MOBILE_APP" },
        };

        private Uri _serverUrl;
        private Uri _apiUrl;

        public LocalDevelopmentAdaptiveServerManager()
        {
            _semaphore = new SemaphoreSlim(1, 1);
        }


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



        public async Task EnsureServerInfoLoaded()
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The lookup runs only while Host is empty or whitespace, so calls after the first
                // success do no network work.
                if (String.IsNullOrWhiteSpace(this.Host))
                {
                    using var client = new HttpClient()
                    {
                        BaseAddress = new Uri("http://directory-server.example:9010/")
                    };

                    if (this.ExtraHeaderKeys is not null && this.ExtraHeaderKeys.Count > 0)
                    {
                        foreach (var pair in this.ExtraHeaderKeys)
                        {
                            // Default headers ride on every request this client sends, including
                            // the lookup below.
                            client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                        }
                    }


                    // The path is relative and resolves against BaseAddress. A virtual device
                    // (emulator or simulator) sends a different CustomerID than a physical one.
                    var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, $"mibemex/api/Server/GetOnlineServerByCustomer?CustomerID=" + (DeviceInfo.DeviceType == DeviceType.Virtual ? "123456788" : "123456789"))).ConfigureAwait(false);

                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var result = JsonConvert.DeserializeObject<ServerHostResult>(json);
                    // The returned OnlineAddress becomes Host and feeds ServerUrl on its first
                    // read.
                    this.Host = result.OnlineAddress;
                }
            }
            finally
            {
                // Released in finally, so a failed request or parse still frees the next waiting
                // caller.
                _semaphore.Release();
            }
        }
    }
}
