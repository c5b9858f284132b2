/*
 * Fixed server settings with a preset Host, so no lookup is needed and EnsureServerInfoLoaded
 * completes at once. ServerUrl and ApiUrl are derived from Host, port 9008 and "test/api" on first
 * read and then cached. Assigning Host after that leaves both unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.Enums;
using Core.FE.Events;
using Core.FE.Managers;
using Core.FE.Managers.Abstractions.Interfaces;

namespace StoreApp.Forms.Managers.GeneralServerManagers
{
    public sealed class LocalDevelopmentEmulatorServerManager : IServerManager
    {
        public string Host { get; set; } = "192.168.30.151";

        public string Protocol { get; } = "http";
        public ushort Port { get; } = 9008;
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
        /// Nothing to load. Returns an already completed task so callers can await this manager
        /// like the network-backed ones.
        /// </summary>
        public Task EnsureServerInfoLoaded()
        {
            return Task.CompletedTask;
        }
    }
}
