/*
 * Builds this tenant's server addresses from fixed parts and caches them on first read.
 */
using Core.Enums;
using Core.FE.Events;
using Core.FE.Managers.Abstractions.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace StoreApp.Forms.Managers;

public sealed class GALLEVOServerManager : IServerManager
{
    /// <summary>
    /// Null until the first read of ServerUrl.
    /// </summary>
    private Uri _serverUrl;
    private Uri _apiUrl;

    public string Protocol { get; } = "http";

    public ushort Port { get; } = 9001;

    public string Host { get; set; } = "store-server.example";

    public string ApiPath { get; } = "mibemex/api";

    public IDictionary<string, string> ExtraHeaderKeys { get; } = new Dictionary<string, string>
    {
        ["cm-client"] = "ONLINESTORE_MOBILE_APP"
    };

    public Uri ServerUrl => _serverUrl ??= new Uri($"{Protocol}://{Host}:{Port}");

    /// <summary>
    /// The relative path is combined against the root path, so the result ends in /mibemex/api. A
    /// blank ApiPath falls back to ServerUrl.
    /// </summary>
    public Uri ApiUrl => _apiUrl ??= string.IsNullOrWhiteSpace(ApiPath)
        ? ServerUrl
        : new Uri(ServerUrl, ApiPath);

    public CaseStrategy CaseStrategy => CaseStrategy.Keep;

    // event never called since EnsuresServerInfo never change anything
    public event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;

    /// <summary>
    /// The host is fixed, so nothing is loaded and the task is already complete.
    /// </summary>
    public Task EnsureServerInfoLoaded() => Task.CompletedTask;
}
