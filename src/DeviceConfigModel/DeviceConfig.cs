/*
 * Describes the JSON form of a device configuration for System.Text.Json: the device identity, its
 * algorithm, and a tree of catalogues whose parameters are grouped into one list per value type.
 * Every member is either nullable or has a default, so any key missing from the JSON leaves null
 * or the default shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace ConfigurationEditor.DeviceCommunication.JsonModels;

[DebuggerDisplay("{Name}")]
public sealed class DeviceConfig
{
    public string? Name { get; set; }
    public string? FirmwareVersion { get; set; }
    public string? FactoryNum { get; set; }
    public bool HasPasswd { get; set; }
    /// <summary>
    /// Binds the JSON key "ID" to this property; every other property binds by its own name.
    /// </summary>
    [JsonPropertyName("ID")]
    public string? Id { get; set; }
    public AlgorithmInfo? Algorithm { get; set; }

    public List<Catalogue>? Catalogues { get; set; }
}

public sealed class AlgorithmInfo
{
    public string? Name { get; set; }
    public string? Group { get; set; }
    public string? Number { get; set; }
    public string? Version { get; set; }
}

[DebuggerDisplay("{Name}")]
public sealed class Catalogue
{
    public string? Name { get; set; }
    public string? AccessRights { get; set; }
    /// <summary>
    /// This is recursive: sub-catalogues have the same shape, so the tree can be any depth.
    /// </summary>
    public List<Catalogue>? Catalogues { get; set; }
    /// <summary>
    /// Each value type has its own list, and a list is null when its key is missing from the JSON.
    /// </summary>
    public List<FloatValue>? Floats { get; set; }
    public List<FloatFixPointValue>? FloatFixPoints { get; set; }
    public List<UnsignedValue>? Unsigneds { get; set; }
    public List<SignedValue>? Signeds { get; set; }
    public List<EnumValue>? Enums { get; set; }
    public List<DateTimeValue>? DateTimes { get; set; }
    public List<DateValue>? Dates { get; set; }
    public List<TimeValue>? Times { get; set; }
    public List<StringValue>? Strings { get; set; }
    public List<StreamValue>? Streams { get; set; }
    public List<IpAddrValue>? IpAddrs { get; set; }
    public List<BoolValue>? Bools { get; set; }
}

/// <summary>
/// Shared shape of the typed parameter entries. T is nullable for numbers and bools, so a missing
/// Value, DefaultValue, MinValue or MaxValue stays null instead of becoming 0 or false.
/// </summary>
[DebuggerDisplay("{Name}")]
public abstract class ParameterBase<T>
{
    public string? Name { get; set; }
    public string? AccessRights { get; set; }
    public T? Value { get; set; } = default;
    public T? DefaultValue { get; set; } = default;
    public T? MinValue { get; set; } = default;
    public T? MaxValue { get; set; } = default;
    public string? DesiredView { get; set; }
    public string? Suffix { get; set; }
    public ModbusDesc? ModbusDesc { get; set; }
    public int? OrderNumber { get; set; }
}

public sealed class UnsignedValue : ParameterBase<ulong?>
{
}

public sealed class SignedValue : ParameterBase<long?>
{
}

public sealed class FloatValue : ParameterBase<double?>
{
}

public sealed class FloatFixPointValue : ParameterBase<double?>
{
}

public sealed class BoolValue : ParameterBase<bool?>
{
}

/// <summary>
/// Adds EncodingCode to the string shape; none of the other string-valued types below has it.
/// </summary>
public sealed class StringValue : ParameterBase<string>
{
    public int? EncodingCode { get; set; }
}

/// <summary>
/// Does not derive from ParameterBase: its values sit in Data as labelled entries, with an optional
/// EnumConverter.
/// </summary>
[DebuggerDisplay("{Name}")]
public sealed class EnumValue
{
    public string? Name { get; set; }
    public string? AccessRights { get; set; }
    /// <summary>
    /// Binds the JSON key "EnumValue" to Data.
    /// </summary>
    [JsonPropertyName("EnumValue")]
    public EnumValueData? Data { get; set; }
    public string? DesiredView { get; set; }
    public string? Suffix { get; set; }
    public ModbusDesc? ModbusDesc { get; set; }
    public EnumConverter? EnumConverter { get; set; }
    public int? EncodingCode { get; set; }
    public int? OrderNumber { get; set; }
}

public sealed class DateTimeValue : ParameterBase<string>
{
}

public sealed class DateValue : ParameterBase<string>
{
}

public sealed class TimeValue : ParameterBase<string>
{
}

public sealed class StreamValue : ParameterBase<string>
{
}

public sealed class IpAddrValue : ParameterBase<string>
{
}

public sealed class ModbusDesc
{
    public string? Addr { get; set; }
    public int SizeBytes { get; set; }
}

public sealed class EnumValueData
{
    /// <summary>
    /// EntriesCount is read exactly as given; nothing here checks it against Entries.
    /// </summary>
    public int EntriesCount { get; set; } = 0;
    public List<EnumEntry>? Entries { get; set; }
    public EnumEntry? Default { get; set; }
    public EnumEntry? Selected { get; set; }
}

[DebuggerDisplay("{Label}")]
public sealed class EnumEntry
{
    public string? Label { get; set; }
    public int Value { get; set; } = 0;
}

/// <summary>
/// Has the same five fields as EnumConverterInfo, but under the names MaxVal and MinVal.
/// </summary>
public sealed class EnumConverter
{
    public long EnumSize { get; set; }
    public int MaxVal { get; set; } = 0;
    public int MinVal { get; set; } = 0;
    public int FirstStringIndex { get; set; } = 0;
    public bool IsNumericalEnum { get; set; } = false;
}
