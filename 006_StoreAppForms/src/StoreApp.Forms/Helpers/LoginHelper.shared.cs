using Core.FE.Models;
using PrinoTec.Shared.Managers.Abstractions.Models;

namespace StoreApp.Forms.Helpers
{
    /// <summary>
    /// Both checks are needed; a null session or null settings means not logged in.
    /// </summary>
    public static class LoginHelper
    {
        /// <summary>
        /// A user is logged in when the session is not anonymous and the saved settings hold the user's id.
        /// </summary>
        public static bool IsLoggedIn(UserSession userSession, UserSettings userSettings)
            => userSession is { IsAnonymous: false } && userSettings is { IsLoggedIn: true };
    }
}
