using System.Globalization;
using Core.FE.Models;

namespace Core.FE.XAM.Prism.Shared.Extensions;

public static class UserSessionExtensions
{
    /// <summary>The numeric account id of the session's user; 0 while the session is anonymous.</summary>
    public static long GetUidAsLong(this UserSession session) =>
        session is null || session.IsAnonymous || !long.TryParse(session.Uid, NumberStyles.Integer, CultureInfo.InvariantCulture, out var uid) ? 0 : uid;
}
