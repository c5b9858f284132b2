using System.Text;

using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.ExceptionHandler;

namespace StoreApp.IXVANO.Droid.Services;

/// <summary>
/// Crash reports go to the log file of unhandled exceptions, which the app uploads on its next start (LogErrorService).
/// </summary>
sealed class CrashesService : ICrashesService
{
    private static readonly object FileLock = new();
    private string? _userId;

    public void SetUserId(string? userId) => _userId = userId;

    public void Report(Exception ex, IDictionary<string, string> properties)
    {
        var report = new StringBuilder()
            .AppendLine($"{DateTimeOffset.Now:O} (user: {_userId ?? "anonymous"})")
            .AppendLine(ex.ToString());
        foreach (var property in properties)
            report.AppendLine($"{property.Key}: {property.Value}");

        lock (FileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalExceptionHandler.LogFilePath)!);
            File.AppendAllText(GlobalExceptionHandler.LogFilePath, report.AppendLine().ToString(), Encoding.UTF8);
        }
    }
}
