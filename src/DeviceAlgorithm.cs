/*
 * Holds the four text fields that identify a device algorithm and converts them to and from the
 * native CsDevAlgo struct used by the device library.
 */
using ConfigurationEditor.DeviceCommunication.Converters;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.DeviceCommunication;
/// <summary>
/// 算法信息
/// </summary>
public class DeviceAlgorithm
{
    public string Name { get; init; } = string.Empty;
    public string Group { get; init; } = string.Empty;
    public string Number { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;

    public DeviceAlgorithm()
    {
    }

    public DeviceAlgorithm(string name, string group, string number, string version)
    {
        Name = name;
        Group = group;
        Number = number;
        Version = version;
    }

    /// <summary>
    /// 检查是有有效信息
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(Name) &&
                           !string.IsNullOrEmpty(Group) &&
                           !string.IsNullOrEmpty(Version) &&
                           !string.IsNullOrEmpty(Number);

    /// <summary>
    /// Passes the native struct's Name, Group, Number and Version straight to the constructor, so
    /// text decoding is left to CsDevAlgo.
    /// </summary>
    public static DeviceAlgorithm FromNative(CsDevAlgo native)
    {
        return new DeviceAlgorithm(native.Name, native.Group, native.Number, native.Version);
    }

    /// <summary>
    /// Converts the C# algorithm to the C representation.
    /// </summary>
    public CsDevAlgo ToNative()
    {
        var native = CsDevAlgo.Create();

        // FixedStringConverter encodes each field as UTF-8 into a buffer with a size of 32; that
        // converter decides how longer text is made to fit.
        native.NameBytes = FixedStringConverter.ToUtf8Bytes(Name, 32);
        native.GroupBytes = FixedStringConverter.ToUtf8Bytes(Group, 32);
        native.NumberBytes = FixedStringConverter.ToUtf8Bytes(Number, 32);
        native.VersionBytes = FixedStringConverter.ToUtf8Bytes(Version, 32);

        return native;
    }

    /// <summary>
    /// Display text, e.g. "X (Group: G, Number: 1, Version: 2)".
    /// </summary>
    public override string ToString()
    {
        return $"{Name} (Group: {Group}, Number: {Number}, Version: {Version})";
    }
}
