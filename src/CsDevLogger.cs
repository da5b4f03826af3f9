/*
 * Sets up native library logging once, the first time the class is used. The static constructor
 * sets the debug level and registers a managed callback, and the static field keeps that delegate
 * alive for native calls.
 */
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.DeviceCommunication;

public static class CsDevLogger
{
    static CsDevLogger()
    {
        SetLogLevel(CsDevLogLevel.LogDebug);

        _currentCallback = new CsDevNative.LogCallback(
            (_, message) =>
            {
                string msg = !string.IsNullOrEmpty(message) ? message : string.Empty;
            });

        CsDevNative.csdev_log_set_callback(_currentCallback);
    }

    public static void SetLogLevel(CsDevLogLevel level)
    {
        CsDevNative.csdev_log_set_log_level((int)level);
    }

    private static CsDevNative.LogCallback? _currentCallback;
}
