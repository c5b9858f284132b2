/*
 * Resolves this tenant's server host at run time, then builds cached server and API URLs from it.
 * Host starts empty. EnsureServerInfoLoaded asks a fixed lookup endpoint for the online address
 * and stores it in Host. A one-slot semaphore makes concurrent callers run the lookup one at a
 * time, so only the first of them finds Host blank. Callers should await it before reading
 * ServerUrl or ApiUrl, because those cache whatever Host holds on their first read.
 */
using Core.Enums;
using Core.FE.Events;
using Core.FE.Managers.Abstractions.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace StoreApp.Forms.Managers;

public sealed class IXVANOServerManager : IServerManager
{
    /// <summary>
    /// Initial and maximum count of one, so at most one caller is inside the lookup at a time.
    /// </summary>
    private readonly SemaphoreSlim _semaphore;

    private Uri _serverUrl;
    private Uri _apiUrl;

    public IXVANOServerManager() => _semaphore = new SemaphoreSlim(1, 1);

    public string Protocol { get; } = "http";

    public ushort Port { get; } = 9010;

    /// <summary>
    /// Empty until EnsureServerInfoLoaded stores the looked-up address.
    /// </summary>
    public string Host { get; set; } = string.Empty;

    public string ApiPath { get; } = "mibemex/api";

    public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string>
    {
        ["cm-client"] = "ONLINESTORE_MOBILE_APP"
    };

    /// <summary>
    /// Cached on first read. If Host is still empty at that point, the text passed to Uri has no
    /// host.
    /// </summary>
    public Uri ServerUrl => _serverUrl ??= new Uri($"{Protocol}://{Host}:{Port}");

    public Uri ApiUrl => _apiUrl ??= string.IsNullOrWhiteSpace(ApiPath)
        ? ServerUrl
        : new Uri(ServerUrl, ApiPath);

    public CaseStrategy CaseStrategy => CaseStrategy.Keep;

    public event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;

    public async Task EnsureServerInfoLoaded()
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            // Checked inside the lock. A caller that waited while another caller finished the
            // lookup sees Host already set and skips the request. If the earlier lookup threw,
            // Host is still blank and the request is tried again.
            if (string.IsNullOrWhiteSpace(Host))
            {
                using var client = new HttpClient();

                client.BaseAddress = new Uri("http://store-server.example:9010/");

                // Copies each ExtraHeaderKeys entry onto the client's default request headers.
                if (ExtraHeaderKeys is not null && ExtraHeaderKeys.Count > 0)
                {
                    foreach (var header in ExtraHeaderKeys)
                        client.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

                using var req = new HttpRequestMessage(HttpMethod.Get, "mibemex/api/Server/GetOnlineServerByCustomer?CustomerID=582649371");

                // ResponseHeadersRead returns once the headers arrive, so the body is read from
                // the stream below instead of being buffered first.
                var response = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead)
                                           .ConfigureAwait(false);

                var stream = await response.Content.ReadAsStreamAsync()
                                                    .ConfigureAwait(false);

                using var streamReader = new StreamReader(stream);
                using var reader = new Newtonsoft.Json.JsonTextReader(streamReader);

                // ServerHostResult requires OnlineAddress, so a body without it makes the
                // deserializer throw and Host stays unchanged.
                var result = Newtonsoft.Json.JsonSerializer.CreateDefault().Deserialize<ServerHostResult>(reader);

                Host = result.OnlineAddress;
            }
        }
        finally
        {
            // Released in finally so that a failed request or parse does not leave later callers
            // waiting forever.
            _semaphore.Release();
        }
    }
}
