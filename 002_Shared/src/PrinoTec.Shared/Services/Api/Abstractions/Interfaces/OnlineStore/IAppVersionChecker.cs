using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Models.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// A null result from CheckUpdate means there is no update. The parameterless form takes no
    /// platform or version, so the implementation supplies them itself. AddAppVersion records a
    /// version, and isRequired marks whether it is mandatory.
    /// </summary>
    public interface IAppVersionChecker
    {
        /// <summary>
        /// Checks for update, returns null if there's no update.
        /// </summary>
        /// <returns></returns>
        Task<AppUpdateStatus?> CheckUpdate();

        /// <summary>
        /// Checks for new update, returns null if there's no update.
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        Task<AppUpdateStatus?> CheckUpdate(string platform, string version);

        /// <summary>
        /// Adds new app version.
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="version"></param>
        /// <param name="isRequired"></param>
        /// <returns></returns>
        Task<AddAppVersionCheckerResponse?> AddAppVersion(string platform, string version, bool isRequired);
    }
}
