using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.Enums;
using Core.FE.Events;
using Core.FE.Managers.Abstractions.Interfaces;

namespace Core.FE.Managers
{
    /// <summary>
    /// Represents the core functionalities for the managing of servers.
    /// </summary>
    public sealed class ServerManagerCore : IServerManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerManagerCore"/> class.
        /// </summary>
        /// <param name="protocol">The protocol used by the server - <b>e.g. 'https'</b>.</param>
        /// <param name="host">The host corresponding to the actual server u.r.l - <b>e.g. '127.0.0.1' or 'api.mydomain.example'</b>.</param>
        /// <param name="port">The port of the running server application.</param>
        /// <param name="apiPath">The optional path prefix under which the api endpoints are hosted - e.g. "api".</param>
        /// <param name="caseStrategy">The case strategy to apply to the Api.</param>
        public ServerManagerCore([DisallowNull] string protocol, [DisallowNull] string host, ushort port, [AllowNull] string apiPath, CaseStrategy caseStrategy)
        {
            Protocol = protocol;
            Host = host;
            Port = port;

            if (string.IsNullOrWhiteSpace(apiPath))
            {
                ApiPath = null;
            }
            else
            {
                var sanitizedApiPath = apiPath.Trim('/', '\\');
                ApiPath = string.IsNullOrWhiteSpace(sanitizedApiPath) ? null : sanitizedApiPath;
            }

            CaseStrategy = caseStrategy;
        }

        /// <summary>
        /// Gets the current <see langword="protocol"/>.
        /// </summary>
        public string Protocol { [return: NotNull] get; }

        /// <summary>
        /// Gets the <see langword="host"/>.
        /// </summary>
        public string Host { [return: NotNull] get; [param: DisallowNull] set; }

        /// <summary>
        /// Gets the <see cref="Task"/> used for ensuring that server-information are loaded.
        /// </summary>
        /// <remarks>
        /// Since the API server is a well-known single server with fixed protocol, host and port,
        /// there is no need for it to do anything server-specific in its implementation.
        /// <b>For multiple-servers such logic may be required to ensure all cases are handled.</b>
        /// </remarks>
        public Task EnsureServerInfoLoaded()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the <see langword="port"/>.
        /// </summary>
        public ushort Port { get; }

        /// <summary>
        /// Gets the API path prefix, without leading or trailing slashes.<br />
        /// May be <see langword="null"/> when the Api is hosted at the root.
        /// </summary>
        public string ApiPath { [return: MaybeNull] get; }

        [DisallowNull, MaybeNull]
        private Uri _serverUrl;

        /// <summary>
        /// Gets the <see langword="uri"/> value built from protocol, host and port.
        /// </summary>
        public Uri ServerUrl
        {
            [return: NotNull]
            get => _serverUrl ??=
                new Uri($"{Protocol}://{Host}:{Port}");
        }

        [DisallowNull, MaybeNull]
        private Uri _apiUrl;

        /// <summary>
        /// Gets the <see langword="uri"/> value of the server,
        /// including the API path prefix when configured - e.g. <c>http://host:port/api</c>.
        /// </summary>
        public Uri ApiUrl
        {
            [return: NotNull]
            get => _apiUrl ??=
                string.IsNullOrWhiteSpace(ApiPath)
                    ? ServerUrl
                    : new Uri(ServerUrl, ApiPath);
        }

        /// <summary>
        /// Gets the <b>case strategy</b> for the Api.
        /// </summary>
        public CaseStrategy CaseStrategy { get; }

        /// <summary>
        /// Gets extra headers added by a concrete implementation, which
        /// are to be hooked into the correlated request-pipeline e.g.
        /// <b>Http</b>-pipeline.
        /// </summary>
        /// <remarks>
        /// <b>NOTE:</b> It's up to the concrete implementation to decide
        /// what header-name-keys to use as well as header-value-keys.
        /// </remarks>
        public IDictionary<string, string> ExtraHeaderKeys { [return: MaybeNull] get; }

        /// <summary>
        /// Occurs when the <see cref="ServerUrl"/> provided by a concrete implementation changes.
        /// </summary>
        public event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;

    }
}
