/*
 * A sequential struct of device details: three 32-byte UTF-8 text fields, an embedded CsDevAlgo,
 * an int, then a 64-byte identifier field, in that order.
 */
using System.Runtime.InteropServices;
using ConfigurationEditor.DeviceCommunication.Converters;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

[StructLayout(LayoutKind.Sequential)]
public struct CsDevInfo
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] NameBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] FirmwareVersionBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] FactoryNumberBytes;

    /// <summary>
    /// Embedded by value, so its four 32-byte fields sit inline between FactoryNumberBytes and
    /// HasPassword.
    /// </summary>
    public CsDevAlgo Algorithm;
    public int HasPassword;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] IdBytes;

    public string Name => FixedStringConverter.FromUtf8Bytes(NameBytes);
    public string FirmwareVersion => FixedStringConverter.FromUtf8Bytes(FirmwareVersionBytes);
    public string FactoryNumber => FixedStringConverter.FromUtf8Bytes(FactoryNumberBytes);
    public string Id => FixedStringConverter.FromUtf8Bytes(IdBytes);

    /// <summary>
    /// Fills every array at its declared size, including those of the nested algorithm, which
    /// leaves all text empty and HasPassword zero.
    /// </summary>
    public static CsDevInfo Create()
    {
        return new CsDevInfo
        {
            NameBytes = new byte[32],
            FirmwareVersionBytes = new byte[32],
            FactoryNumberBytes = new byte[32],
            Algorithm = CsDevAlgo.Create(),
            HasPassword = 0,
            IdBytes = new byte[64]
        };
    }
}
