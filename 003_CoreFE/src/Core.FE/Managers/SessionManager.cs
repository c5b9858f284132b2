using System.Threading.Tasks;
using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.Providers.Abstractions.Interfaces;
using JetBrains.Annotations;
using System;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

// ReSharper disable InconsistentNaming

namespace Core.FE.Managers
{
    /// <summary>
    /// Represents the session management.
    /// </summary>
    public sealed class SessionManager : ISessionManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionManager"/> class.
        /// </summary>
        /// <param name="storageProvider">The provider to use for access to storage needs.</param>
        public SessionManager([DisallowNull] IStorageProvider storageProvider)
        {
            _storageProvider = storageProvider;
        }

        [NotNull]
        private readonly IStorageProvider _storageProvider;

        private const string UserSessionKey = "UserSession";

        /// <summary>
        /// Begins a <b>Session</b>.
        /// </summary>
        /// <param name="userSession">The user session.</param>
        public Task StartSession([DisallowNull] UserSession userSession)
        {
            if (userSession is null)
                throw new ArgumentNullException(nameof(userSession));

            _cachedUserSession = userSession.IsAnonymous ? null : userSession;
            _isRead = true;

            _storageProvider.SetItemAsync(UserSessionKey, userSession).Forget();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Ends the <b>Session</b> while clearing the current user-session data.
        /// </summary>
        public void EndSession()
        {
            _cachedUserSession = null;
            _isRead = true;

            _storageProvider.DeleteItemAsync(UserSessionKey).Forget();
        }

        [AllowNull]
        private UserSession _cachedUserSession;
        private bool _isRead;

        /// <summary>
        /// Gets the user-session data.
        /// </summary>
        [MustUseReturnValue("The value returned from this method is irrelevant on its own.")]
        [return: NotNull]
        public async Task<UserSession> GetCurrentSession()
        {
            if (!_isRead)
            {
                _cachedUserSession = await _storageProvider.GetItemAsync<UserSession>(UserSessionKey).ConfigureAwait(false);
                _isRead = true;
            }

            return (UserSession)_cachedUserSession?.Clone() ?? (UserSession)UserSession.AnonymousUserSession.Clone();
        }

        /// <summary>
        /// Determines whether the current user-session is anonymous.
        /// </summary>
        /// <returns>The value of <b>true</b> if anonymous; otherwise <b>false</b>.</returns>
        public async Task<bool> IsAnonymousSession()
        {
            var currentSession = await GetCurrentSession().ConfigureAwait(false);
            return currentSession.IsAnonymous;
        }

        /// <summary>
        /// Determines whether the current session is expired or not.
        /// </summary>
        /// <returns>The value of <b>true</b> if expired; otherwise <b>false</b>.</returns>
        public async Task<bool> IsSessionExpired()
        {
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            if (currentSession.IsAnonymous)
                return true;

            if (string.IsNullOrWhiteSpace(currentSession.Token))
                return true;

            return false;
        }
    }
}
