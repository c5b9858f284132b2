using System.Diagnostics;

namespace StoreApp.IXVANO.Droid.Services;

/// <summary>HttpTracer's lines go to the debug output (logcat on a device).</summary>
sealed class HttpTracerLogger : HttpTracer.Logger.ILogger
{
    public void Log(string message) => Debug.WriteLine(message, "HttpTracer");
}
