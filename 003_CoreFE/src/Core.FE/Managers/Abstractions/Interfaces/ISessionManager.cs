/*
 * Contract for the user session lifecycle: start with a non-null UserSession, end synchronously,
 * read the current session, and check anonymity and expiry.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.FE.Models;

namespace Core.FE.Managers.Abstractions.Interfaces
{
    public interface ISessionManager
    {
        Task StartSession
        (
            [DisallowNull]
            [NotNull]
            UserSession userSession
        );

        void EndSession();

        [return: NotNull]
        Task<UserSession> GetCurrentSession();

        Task<bool> IsAnonymousSession();

        Task<bool> IsSessionExpired();
    }
}
