/*
 * Eight log severities valued 0 to 7, most severe first.
 */
namespace ConfigurationEditor.DeviceCommunication;

public enum CsDevLogLevel
{
    LogEmerg,
    LogAlert,
    LogCrit,
    LorError,
    LogWarning,
    LogNotice,
    LogInfo,
    LogDebug
}
