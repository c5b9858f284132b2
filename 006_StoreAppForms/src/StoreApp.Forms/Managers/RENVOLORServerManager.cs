using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Core.Enums;
using Core.FE.Events;
using Core.FE.Managers;
using Core.FE.Managers.Abstractions.Interfaces;
using Newtonsoft.Json;

namespace StoreApp.Forms.Managers
{
    public sealed class RENVOLORServerManager : IServerManager
    {
        /// <summary>
        /// Serialises EnsureServerInfoLoaded so at most one lookup runs at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        public string Host { get; set; } = "main-server.example";

        public string Protocol { get; } = "http";
        public ushort Port { get; } = 9010;
        public string ApiPath { get; } = "mibemex/api";
        public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string>
        {
            { "cm-client", "ONLINESTORE_MOBILE_APP" },
        };

        private Uri _serverUrl;
        private Uri _apiUrl;

        public RENVOLORServerManager()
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
                // Guard clause: a non-blank Host ends the call here, and the finally block still
                // releases the semaphore.
                if (string.IsNullOrWhiteSpace(Host) is false) return;

                using var client = new HttpClient()
                {
                    BaseAddress = new Uri("http://directory-server.example:9010/")
                };

                if (ExtraHeaderKeys is not null && ExtraHeaderKeys.Count > 0)
                {
                    foreach (var pair in ExtraHeaderKeys)
                    {
                        client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                    }
                }

                // The relative path resolves against BaseAddress, and the request message is
                // disposed when the method exits.
                using var request = new HttpRequestMessage(HttpMethod.Get, "mibemex/api/Server/GetOnlineServerByCustomer?CustomerID=369514723");

                // ResponseHeadersRead returns once the headers arrive. The body is then read as a
                // stream below rather than buffered into a string first.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                    .ConfigureAwait(false);

                await using var stream = await response.Content.ReadAsStreamAsync()
                    .ConfigureAwait(false);

                using var streamReader = new StreamReader(stream);
                using var jsonReader = new JsonTextReader(streamReader);
                // CreateDefault applies any global JsonConvert.DefaultSettings. The reader pulls
                // tokens straight from the response stream.
                var result = JsonSerializer.CreateDefault().Deserialize<ServerHostResult>(jsonReader);

                // The returned OnlineAddress becomes Host, which ServerUrl uses on its first read.
                Host = result.OnlineAddress;
            }
            finally
            {
                // Runs on every exit, including the early return and any exception, so the permit
                // is never kept.
                _semaphore.Release();
            }
        }
    }
}
