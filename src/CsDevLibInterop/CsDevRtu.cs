/*
 * A sequential struct of serial link settings, followed by the device details embedded inline.
 */
using System.Runtime.InteropServices;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

[StructLayout(LayoutKind.Sequential)]
public struct CsDevRtu
{
    /// <summary>
    /// Marshalled as a fixed 32-character field rather than a byte array, so it is a plain string
    /// with no decoding property.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string SerialPort;

    public int Baud;
    public byte Parity;
    public int DataBit;
    public int StopBit;
    public int SlaveId;
    public CsDevInfo Info;

    public static CsDevRtu Create()
    {
        return new CsDevRtu
        {
            SerialPort = string.Empty,
            Baud = 0,
            Parity = 0,
            DataBit = 0,
            StopBit = 0,
            SlaveId = 0,
            Info = CsDevInfo.Create()
        };
    }
}
