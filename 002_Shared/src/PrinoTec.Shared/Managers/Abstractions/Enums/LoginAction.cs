/*
 * Whether a session change was a login or a logout; LoggedIn is zero.
 */
namespace PrinoTec.Shared.Managers.Abstractions.Enums
{
    public enum LoginAction
    {
        LoggedIn = 0,
        LoggedOut = 1,
    }
}
