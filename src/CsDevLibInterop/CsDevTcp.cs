/*
 * A sequential struct of a TCP address and port, followed by the device details embedded inline.
 */
using System.Runtime.InteropServices;
using ConfigurationEditor.DeviceCommunication.Converters;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

[StructLayout(LayoutKind.Sequential)]
public struct CsDevTcp
{
    /// <summary>
    /// 16 bytes of ASCII text, read through IpAddress up to the first zero byte.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] IpAddressBytes;

    public int Port;

    public CsDevInfo Info;

    public string IpAddress => FixedStringConverter.FromAsciiBytes(IpAddressBytes);

    public static CsDevTcp Create()
    {
        return new CsDevTcp
        {
            IpAddressBytes = new byte[16],
            Port = 0,
            Info = CsDevInfo.Create()
        };
    }
}
