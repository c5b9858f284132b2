/*
 * Appends unhandled exceptions and unobserved task exceptions to a single UTF-8 file under local
 * application data. Each entry is a round-trip timestamp, then the exception text, then a blank
 * line. HandleUnhandledExceptions hooks both events. DeleteLogFile and Log share FileLock, so a
 * delete never overlaps an append.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Core.FE.XAM.Prism.Shared.ExceptionHandler;

/// <summary>Writes unhandled exceptions to a log file that is uploaded on the next start (LogErrorService).</summary>
public static class GlobalExceptionHandler
{
    private static readonly object FileLock = new();

    public static string LogFilePath { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnhandledExceptions.log");

    public static void HandleUnhandledExceptions()
    {
        // An ExceptionObject that is not an Exception becomes null, and Log skips it.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => Log(e.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (_, e) => Log(e.Exception);
    }

    public static void DeleteLogFile()
    {
        lock (FileLock)
        {
            if (File.Exists(LogFilePath))
                File.Delete(LogFilePath);
        }
    }

    private static void Log(Exception? exception)
    {
        if (exception is null)
            return;

        lock (FileLock)
        {
            // Creates the folder if it is missing; this does nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)!);
            File.AppendAllText(LogFilePath, $"{DateTimeOffset.Now:O}{Environment.NewLine}{exception}{Environment.NewLine}{Environment.NewLine}", Encoding.UTF8);
        }
    }
}
