/*
 * Checks DeviceInfo and DeviceAlgorithm against the native CsDevTcp, CsDevRtu, CsDevInfo and
 * CsDevAlgo structures, whose text fields are fixed-size UTF-8 byte buffers filled by hand through
 * Text and Info. Further tests cover the algorithm round trip with an over-long name,
 * GetFactoryName and TemplateInfoCopy.
 */
using System.Text;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.DeviceCommunication.Tests;

public class DeviceInfoTests
{
    private static byte[] Text(string text, int size)
    {
        // Unused bytes stay zero, so "Demo" in 32 bytes is four bytes followed by 28 zeros. CopyTo
        // throws when the text needs more bytes than size.
        var buffer = new byte[size];
        Encoding.UTF8.GetBytes(text).CopyTo(buffer, 0);
        return buffer;
    }

    private static CsDevInfo Info()
    {
        var info = CsDevInfo.Create();
        info.NameBytes = Text("Demo", 32);
        info.FirmwareVersionBytes = Text("2.4", 32);
        info.FactoryNumberBytes = Text("SN-1", 32);
        info.IdBytes = Text("id-1", 64);
        // Any value of 1 is read back as HasPassword true.
        info.HasPassword = 1;
        info.Algorithm = new DeviceAlgorithm("Boiler", "Heating", "17", "1.2").ToNative();
        return info;
    }

    [Fact]
    public void FromNativeReadsTcpAndRtuDevices()
    {
        var tcp = CsDevTcp.Create();
        tcp.IpAddressBytes = Text("192.0.2.7", 16);
        tcp.Port = 502;
        tcp.Info = Info();
        var rtu = CsDevRtu.Create();
        (rtu.SerialPort, rtu.Baud, rtu.Parity, rtu.DataBit, rtu.StopBit, rtu.SlaveId) = ("/dev/ttyS0", 9600, 2, 7, 2, 5);
        rtu.Info = Info();

        var fromTcp = DeviceInfo.FromNative(tcp);
        var fromRtu = DeviceInfo.FromNative(rtu);

        // The field of the transport not in use comes back as an empty string: SerialPort for TCP,
        // and IpAddress for RTU below.
        Assert.Equal(("Demo", "2.4", "SN-1", "id-1", true, "Boiler", ConnectionType.Tcp, "192.0.2.7", 502, string.Empty),
            (fromTcp.Name, fromTcp.FirmwareVersion, fromTcp.FactoryNumber, fromTcp.Id, fromTcp.HasPassword,
                fromTcp.Algorithm.Name, fromTcp.ConnectionType, fromTcp.IpAddress, fromTcp.Port, fromTcp.SerialPort));
        Assert.Equal(("Demo", "id-1", ConnectionType.Rtu, "/dev/ttyS0", 9600, (byte)2, 7, 2, 5, string.Empty),
            (fromRtu.Name, fromRtu.Id, fromRtu.ConnectionType, fromRtu.SerialPort, fromRtu.Baud, fromRtu.Parity,
                fromRtu.DataBit, fromRtu.StopBit, fromRtu.SlaveId, fromRtu.IpAddress));
    }

    [Fact]
    public void AlgorithmGoesToNativeAndBackWithLongTextCut()
    {
        // A 40-character name goes to native form and comes back cut to 31 characters, while the
        // short fields survive unchanged.
        var back = DeviceAlgorithm.FromNative(new DeviceAlgorithm(new string('x', 40), "Heating", "17", "1.2").ToNative());

        Assert.Equal((new string('x', 31), "Heating", "17", "1.2"), (back.Name, back.Group, back.Number, back.Version));
        Assert.True(back.IsValid);
        // A freshly created CsDevAlgo maps to an algorithm that is not valid.
        Assert.False(DeviceAlgorithm.FromNative(CsDevAlgo.Create()).IsValid);
    }

    [Fact]
    public void FactoryNameFallsBackToNameAndTemplateCopyKeepsTheTemplate()
    {
        var template = new DeviceInfo("Demo", "2.4", "demo.prg") { WhatsNew = "fixes", AboutDevice = "about", Port = 502 };

        var copy = template.TemplateInfoCopy();

        // Without an algorithm name the factory name is the device Name. The next line shows that
        // an algorithm name takes precedence.
        Assert.Equal("Demo", template.GetFactoryName());
        Assert.Equal("Boiler", new DeviceInfo { Name = "Demo", Algorithm = new DeviceAlgorithm("Boiler", "", "", "") }.GetFactoryName());
        Assert.NotSame(template, copy);
        Assert.Same(template.Algorithm, copy.Algorithm);
        // The copy keeps the template fields and shares the same Algorithm instance, but Port goes
        // back to 0.
        Assert.Equal(("Demo", "2.4", "fixes", "about", 0), (copy.Name, copy.FirmwareVersion, copy.WhatsNew, copy.AboutDevice, copy.Port));
    }
}
