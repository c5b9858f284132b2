using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces
{
    /// <summary>
    /// Service for logging errors to local file system.
    /// </summary>
    public interface ILogErrorService
    {
        /// <summary>
        /// Gets full path for log file.
        /// </summary>
        /// <returns></returns>
        Task<string> GetLogFilePath();

        /// <summary>
        /// Deletes log file.
        /// </summary>
        /// <returns></returns>
        Task DeleteLogFile();

        /// <summary>
        /// Saves log, reads previous content, concatenate it with lines queue and attaches date, time, and line breakers.
        /// Writes string into file again.
        /// </summary>
        /// <param name="logText"></param>
        /// <param name="appVersion"></param>
        /// <returns></returns>
        Task SaveLog(string logText, string appVersion);
    }
}
