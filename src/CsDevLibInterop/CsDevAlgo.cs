/*
 * A sequential struct laid out inline as four 32-byte text fields, each read as a UTF-8 string up
 * to its first zero byte.
 */
using ConfigurationEditor.DeviceCommunication.Converters;
using System.Runtime.InteropServices;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

[StructLayout(LayoutKind.Sequential)]
public struct CsDevAlgo
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] NameBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] GroupBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] NumberBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] VersionBytes;

    /// <summary>
    /// Each property decodes its bytes again on every read; nothing is cached.
    /// </summary>
    public string Name => FixedStringConverter.FromUtf8Bytes(NameBytes);
    public string Group => FixedStringConverter.FromUtf8Bytes(GroupBytes);
    public string Number => FixedStringConverter.FromUtf8Bytes(NumberBytes);
    public string Version => FixedStringConverter.FromUtf8Bytes(VersionBytes);

    /// <summary>
    /// Allocates every array at its declared 32-byte length and all zeros, so each string property
    /// reads as empty and each array matches the marshalled layout.
    /// </summary>
    public static CsDevAlgo Create()
    {
        return new CsDevAlgo
        {
            NameBytes = new byte[32],
            GroupBytes = new byte[32],
            NumberBytes = new byte[32],
            VersionBytes = new byte[32],
        };
    }
}
