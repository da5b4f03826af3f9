/*
 * Describes one device for the editor. It holds the identity and algorithm read from the native
 * library, connection settings for either TCP or RTU, and display data such as an image and text.
 * Each FromNative overload fills the identity and only the settings for its own connection type;
 * the other type's fields stay empty or 0. TemplateInfoCopy copies only the template-level fields.
 */
using Avalonia.Media.Imaging;
using ConfigurationEditor.DeviceCommunication.Converters;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.DeviceCommunication;
/// <summary>
/// 设备信息
/// </summary>
public class DeviceInfo
{
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// 固件版本
    /// </summary>
    public string FirmwareVersion { get; set; } = string.Empty;

    /// <summary>
    /// 工厂编号（只读）
    /// </summary>
    public string FactoryNumber { get; init; } = string.Empty;

    /// <summary>
    /// 设备标识符（只读）
    /// </summary>
    public string Id { get; init; } = string.Empty;
    /// <summary>
    /// 算法信息（只读）
    /// </summary>
    public DeviceAlgorithm Algorithm { get; init; } = new();
    /// <summary>
    /// Used for TCP connections, together with Port.
    /// </summary>
    public string IpAddress { get; set; } = string.Empty;
    /// <summary>
    /// This and Baud through SlaveId are serial settings, filled only for RTU devices.
    /// </summary>
    public string SerialPort { get; set; } = string.Empty;
    public ConnectionType ConnectionType { get; set; }
    public DeviceParameters? Parameters { get; set; }
    public int Port { get; set; } = 0;
    public int Baud { get; set; } = 0;
    public byte Parity { get; set; } = 0;
    public int DataBit { get; set; } = 0;
    public int StopBit { get; set; } = 0;
    public int SlaveId { get; set; } = 0;
    public Bitmap? Image { get; set; } = null;
    public string WhatsNew { get; set; } = string.Empty;
    public string AboutDevice { get; set; } = string.Empty;
    public string PrgFilePath { get; init; } = string.Empty;
    public bool HasPassword { get; init; } = false;

    public DeviceInfo() { }

    /// <summary>
    /// All other members, including Id and FactoryNumber, keep their defaults.
    /// </summary>
    public DeviceInfo(string name, string version, string prgFilePath)
    {
        FirmwareVersion = version;
        Name = name;
        PrgFilePath = prgFilePath;
    }

    /// <summary>
    /// Shallow-copy information from template.
    /// </summary>
    public DeviceInfo TemplateInfoCopy()
    {
        // Algorithm and Image are shared by reference. In the copy, the identity, connection
        // settings, Parameters, PrgFilePath and HasPassword keep their defaults.
        return new DeviceInfo()
        {
            Name = this.Name,
            FirmwareVersion = this.FirmwareVersion,
            Algorithm = Algorithm,
            Image = this.Image,
            WhatsNew = WhatsNew,
            AboutDevice = AboutDevice
        };
    }

    // Conversion from CsDevTcp
    public static DeviceInfo FromNative(CsDevTcp tcp)
    {
        var info = tcp.Info;

        // The native password flag is an integer; any nonzero value means the device has a
        // password.
        return new DeviceInfo
        {
            Name = info.Name,
            FirmwareVersion = info.FirmwareVersion,
            FactoryNumber = info.FactoryNumber,
            Id = info.Id,
            HasPassword = info.HasPassword != 0,
            Algorithm = DeviceAlgorithm.FromNative(info.Algorithm),
            ConnectionType = ConnectionType.Tcp,
            IpAddress = tcp.IpAddress,
            Port = tcp.Port
        };
    }

    // Conversion from CsDevRtu
    public static DeviceInfo FromNative(CsDevRtu rtu)
    {
        var info = rtu.Info;

        // Same mapping as the TCP overload, but with the serial port settings in place of the
        // address and port.
        return new DeviceInfo
        {
            Name = info.Name,
            FirmwareVersion = info.FirmwareVersion,
            FactoryNumber = info.FactoryNumber,
            Id = info.Id,
            HasPassword = info.HasPassword != 0,
            Algorithm = DeviceAlgorithm.FromNative(info.Algorithm),
            ConnectionType = ConnectionType.Rtu,
            SerialPort = rtu.SerialPort,
            Baud = rtu.Baud,
            Parity = rtu.Parity,
            DataBit = rtu.DataBit,
            StopBit = rtu.StopBit,
            SlaveId = rtu.SlaveId
        };
    }

    /// <summary>
    /// Returns (if possible) the name of the device from the factory program.
    /// </summary>
    public string GetFactoryName()
    {
        // Falls back to Name when the algorithm name is null or empty; e.g. Name "D1" with
        // Algorithm.Name "" returns "D1".
        if (string.IsNullOrEmpty(Algorithm.Name))
            return Name;

        return Algorithm.Name;
    }

    public override string ToString()
    {
        return $"{Name} (FW: {FirmwareVersion}, S/N: {FactoryNumber}, ID: {Id})";
    }
}
