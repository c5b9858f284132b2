/*
 * Sends HTTP requests for the app, stamping each one with control headers before passing it to the
 * injected INetworkProvider, which performs the send and returns the response with the
 * deserialized payload. Send validates the request, awaits AddControlFields, then delegates. The
 * header values come from the culture, application, session and device services captured at
 * construction. Each header is removed before it is added, so sending the same HttpRequestMessage
 * again replaces the earlier values instead of adding a second copy.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Prism.Services;

using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.Providers.Abstractions.Interfaces;

namespace Core.FE.XAM.Prism.Managers
{
    public sealed class NetworkManager : INetworkManager
    {
        /// <summary>
        /// Random request client reference number added to each HTTP request.
        /// </summary>
        /// <remarks>
        /// A GUID is used for this purpose.
        /// </remarks>
        private const string RequestClientReferenceNumberHeaderKey = "Request-Client-Reference-Number";

        /// <summary>
        /// Standard HTTP Authorization header.
        /// </summary>
        private const string AuthorizationHeaderKey = "Authorization";

        /// <summary>
        /// The platform, version, language and country headers below are set on every request,
        /// whether or not the session is anonymous.
        /// </summary>
        private const string PlatformHeaderKey = "Platform";

        private const string VersionHeaderKey = "Version";

        private const string LanguageHeaderKey = "Language";

        private const string CountryHeaderKey = "Country";


        /// <summary>
        /// Supplies both the default country and the language header.
        /// </summary>
        [NotNull]
        private readonly ICultureManager _cultureManager;

        [NotNull]
        private readonly IApplicationManager _applicationManager;

        [NotNull]
        private readonly ISessionManager _sessionManager;

        [NotNull]
        private readonly IDeviceService _deviceService;

        /// <summary>
        /// Performs the actual transport; this class only prepares headers.
        /// </summary>
        [NotNull]
        private readonly INetworkProvider _networkProviderProvider;


        /// <summary>
        /// Every dependency is mandatory; a null argument throws ArgumentNullException at
        /// construction rather than at the first send.
        /// </summary>
        public NetworkManager(
            [DisallowNull] ICultureManager cultureManager,
            [DisallowNull] IApplicationManager applicationManager,
            [DisallowNull] ISessionManager sessionManager,
            [DisallowNull] IDeviceService deviceService,
            [DisallowNull] INetworkProvider networkProvider)
        {
            _cultureManager = cultureManager ?? throw new ArgumentNullException(nameof(cultureManager));
            _applicationManager = applicationManager ?? throw new ArgumentNullException(nameof(applicationManager));
            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _networkProviderProvider = networkProvider ?? throw new ArgumentNullException(nameof(networkProvider));
        }

        /// <summary>
        /// Add control fields that are almost common for all <see cref="HttpRequestMessage"/>s.
        /// </summary>
        /// <param name="requestMessage">The <see cref="HttpRequestMessage"/> to extend.</param>
        [return: NotNull]
        private async Task AddControlFields([DisallowNull] HttpRequestMessage requestMessage)
        {
            requestMessage.Headers.Remove(RequestClientReferenceNumberHeaderKey);
            // A new GUID on every call, so a resent message gets a fresh reference number.
            requestMessage.Headers.Add(RequestClientReferenceNumberHeaderKey, Guid.NewGuid().ToString());

            // The default country is the culture's three-letter code, for example fra becomes FRA;
            // a signed-in session with a non-blank country code replaces it below.
            var countryCode = _cultureManager.CurrentCountryIso3.ToUpperInvariant();

            // The authorization token is not added for non-authenticated users.
            var isAnonymousSession = await _sessionManager.IsAnonymousSession()
                                                          .ConfigureAwait(false);

            if (!isAnonymousSession)
            {
                // The code relies on a non-anonymous session always having a current session
                // object; a null session would throw here.
                var session = await _sessionManager.GetCurrentSession()
                                                   .ConfigureAwait(false);

                requestMessage.Headers.Remove(AuthorizationHeaderKey);
                requestMessage.Headers.TryAddWithoutValidation(AuthorizationHeaderKey, session!.Token!); // the token is the e-mail or phone number signed in with, not a "scheme value" pair

                if (!string.IsNullOrWhiteSpace(session.CountryCode))
                {
                    countryCode = session.CountryCode;
                }
            }

            requestMessage.Headers.Remove(PlatformHeaderKey);
            requestMessage.Headers.Add(PlatformHeaderKey, _deviceService.DeviceRuntimePlatform);

            requestMessage.Headers.Remove(VersionHeaderKey);
            requestMessage.Headers.Add(VersionHeaderKey, _applicationManager.Version);

            requestMessage.Headers.Remove(LanguageHeaderKey);
            // The language is the two-letter ISO name uppercased; for example a culture of fr-FR
            // gives FR.
            requestMessage.Headers.Add(LanguageHeaderKey, _cultureManager.CurrentCulture.TwoLetterISOLanguageName.ToUpperInvariant());

            requestMessage.Headers.Remove(CountryHeaderKey);
            // Uppercased again because a session-supplied code may be lowercase; for example a
            // session code of be yields BE.
            requestMessage.Headers.Add(CountryHeaderKey, countryCode.ToUpperInvariant());
        }


        #region Public Hthods

        [return: NotNull]
        public async Task<(HttpResponseMessage HttpResponseMessage, T? Data)> Send<T>([DisallowNull] HttpRequestMessage requestMessage, CancellationToken ct = default)
        {
            if (requestMessage == null)
            {
                throw new ArgumentNullException(nameof(requestMessage));
            }

            // We add "generic headers" just there, to wrap-up all the calls that we submit to the backend.
            await AddControlFields(requestMessage)
                .ConfigureAwait(false);

            // The control headers are in place before this call because AddControlFields is
            // awaited first; with ConfigureAwait(false) the send may continue on a thread-pool
            // thread rather than the UI thread.
            return await _networkProviderProvider.Send<T>(requestMessage, ct)
                                       .ConfigureAwait(false);
        }

        #endregion
    }
}
