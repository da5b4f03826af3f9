/*
 * Default TCP port and serial settings; the Create methods of the device structs set zeros instead
 * of these.
 */
namespace ConfigurationEditor.DeviceCommunication
{
    public static class DeviceConstants
    {
        public const int DefaultPort = 502;

        public const int DefaultBaud = 115200;
        public const byte DefaultParity = 0;
        public const int DefaultDataBit = 8;
        public const int DefaultStopBit = 1;
        public const int DefaultSlaveId = 1;
    }
}
