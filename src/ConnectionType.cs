/*
 * Link kinds for a device: TCP, RTU over a serial line, or none.
 */
namespace ConfigurationEditor.DeviceCommunication
{
    public enum ConnectionType
    {
        Tcp,
        Rtu,
        None
    }
}
