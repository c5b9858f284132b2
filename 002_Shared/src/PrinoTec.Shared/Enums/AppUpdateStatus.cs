/*
 * Outcomes of an app update check, numbered 1 to 4; a zero default matches none.
 */
namespace PrinoTec.Shared.Enums
{
    public enum AppUpdateStatus
    {
        RequiredUpdate = 1,
        OptionalUpdate = 2,
        NoUpdate = 3,
        AppUpdateCheckFailed = 4,
    }
}
