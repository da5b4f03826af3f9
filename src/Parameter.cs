/*
 * Models one editable device parameter. It pairs the value read from the device with a prepared
 * value being edited, plus a default, and IsModified compares the first two. Parameter holds the
 * shared metadata. RangedParameter and StringBasedParameter store their values as strings, while
 * EnumParameter and BoolParameter store typed values. Copying is a chain: each concrete
 * CreateCopy() builds a new instance with its own extra fields, then passes it to the protected
 * CreateCopy(Parameter). Each base layer overrides that method to copy its own fields and then
 * calls its base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.DeviceCommunication;
public abstract class Parameter
{
    public string Name { get; set; } = string.Empty;
    public AccessRights AccessRights { get; set; }
    public string Suffix { get; set; } = string.Empty;
    public abstract object? DeviceValue { get; set; }
    public abstract object? PreparedValue { get; set; }
    public abstract object? DefaultValue { get; set; }
    public string DesiredView { get; set; } = string.Empty;
    public int? OrderNumber { get; set; } = null;
    public ModbusDescriptor ModbusInfo { get; set; } = new();
    /// <summary>
    /// Uses the static object.Equals, so two nulls match; otherwise the value's own Equals decides
    /// (string content, EnumOption.Value, or the boxed bool).
    /// </summary>
    public bool IsModified => !Equals(PreparedValue, DeviceValue);

    /// <summary>
    /// Each concrete type creates its own instance and passes it to the protected overload, which
    /// fills in the inherited fields.
    /// </summary>
    public abstract Parameter CreateCopy();

    protected virtual Parameter CreateCopy(Parameter to)
    {
        to.Name = Name;
        to.AccessRights = AccessRights;
        to.Suffix = Suffix;
        to.DesiredView = DesiredView;
        to.OrderNumber = OrderNumber;
        // Uses a new descriptor so the copy and the original can change their Modbus data
        // separately.
        to.ModbusInfo = new ModbusDescriptor(ModbusInfo);

        return to;
    }

    protected Parameter()
    {

    }
}

public abstract class RangedParameter: Parameter
{
    protected string? _preparedValue;
    protected string? _deviceValue;
    protected string? _defaultValue;

    public override object? DeviceValue
    {
        get => _deviceValue;
        // A null becomes an empty string; a value that is not a string throws InvalidCastException
        // at the cast.
        set => _deviceValue = (string?)value ?? string.Empty;
    }

    public override object? PreparedValue
    {
        get => _preparedValue;
        set => _preparedValue = (string?)value ?? string.Empty;
    }

    public override object? DefaultValue
    {
        get => _defaultValue;
        set => _defaultValue = (string?)value ?? string.Empty;
    }

    /// <summary>
    /// Writes the fields directly, so nulls are kept as given, and leaves PreparedValue unchanged.
    /// </summary>
    public void SetValues(string current, string defaultVal, string min, string max)
    {
        _deviceValue = current;
        _defaultValue = defaultVal;
        MinValue = min;
        MaxValue = max;
    }

    public string? MinValue { get; set; }
    public string? MaxValue { get; set; }

    protected override Parameter CreateCopy(Parameter toObj)
    {
        // Throws if a concrete type passes an object that is not a RangedParameter.
        var to = toObj as RangedParameter ?? throw new Exception("Invalid object");

        to._preparedValue = _preparedValue;
        to._deviceValue = _deviceValue;
        to._defaultValue = _defaultValue;
        to.MinValue = MinValue;
        to.MaxValue = MaxValue;

        // The Parameter fields are copied last, after this layer's values.
        return base.CreateCopy(to);
    }

    protected RangedParameter()
    {

    }
}

public abstract class StringBasedParameter: Parameter
{
    protected string _preparedValue = string.Empty;
    protected string? _deviceValue;
    protected string _defaultValue = string.Empty;
    public override object? DeviceValue
    {
        get => _deviceValue;
        // Unlike the other two values, a null device value stays null.
        set => _deviceValue = (string?)value;
    }

    public override object PreparedValue
    {
        get => _preparedValue;
        // Accepts any object through ToString, e.g. the int 5 becomes "5"; null becomes an empty
        // string.
        set => _preparedValue = value?.ToString() ?? string.Empty;
    }

    public int? EncodingCode { get; set; } = null;

    public override object DefaultValue
    {
        get => _defaultValue;
        set => _defaultValue = (string?)value ?? string.Empty;
    }

    public void SetValues(string current, string defaultVal)
    {
        _deviceValue = current;
        _defaultValue = defaultVal;
    }

    protected override Parameter CreateCopy(Parameter toObj)
    {
        var to = toObj as StringBasedParameter ?? throw new Exception("Invalid object");

        to._preparedValue = _preparedValue;
        to._deviceValue = _deviceValue;
        to._defaultValue = _defaultValue;
        to.EncodingCode = EncodingCode;

        return base.CreateCopy(to);
    }

    protected StringBasedParameter() { }
}

public class FloatParameter: RangedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new FloatParameter());
    }
}

public class FloatFixPointParameter : RangedParameter
{
    public int FixPointPosition { get; set; }

    /// <summary>
    /// Same as the base SetValues but also stores the fixed-point position.
    /// </summary>
    public void SetValues(string current, string defaultVal, string min, string max, int fixPointPos)
    {
        _deviceValue = current;
        _defaultValue = defaultVal;
        MinValue = min;
        MaxValue = max;
        FixPointPosition = fixPointPos;
    }

    public override Parameter CreateCopy()
    {
        // FixPointPosition is set here because the base copy chain copies only RangedParameter and
        // Parameter fields.
        var to = new FloatFixPointParameter()
        {
            FixPointPosition = FixPointPosition
        };

        return base.CreateCopy(to);
    }
}

public class UnsignedParameter : RangedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new UnsignedParameter());
    }
}

public class SignedParameter : RangedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new SignedParameter());
    }
}

public class EnumParameter: Parameter
{
    private EnumOption? _preparedOption;
    /// <summary>
    /// Copied along with the other options but not exposed through DeviceValue or PreparedValue.
    /// </summary>
    private EnumOption? _selectedOption;
    private EnumOption? _selectedDeviceOption;
    private EnumOption? _defaultOption;
    private int? _encodingCode;

    public EnumOption? SelectedDeviceOption
    {
        get => _selectedDeviceOption;
        set => _selectedDeviceOption = value;
    }
    public EnumOption? SelectedOption
    {
        get => _selectedOption;
        set => _selectedOption = value;
    }
    public EnumOption? PreparedOption
    {
        get => _preparedOption;
        set => _preparedOption = value;
    }
    public EnumOption? DefaultOption
    {
        get => _defaultOption;
        set => _defaultOption = value;
    }

    public int? EncodingCode
    {
        get => _encodingCode;
        set => _encodingCode = value;
    }

    public override object? DeviceValue
    {
        get => _selectedDeviceOption;
        set
        {
            // Any value that is not an EnumOption, including null, is ignored, and the previous
            // device option stays.
            if (value is EnumOption deviceOption)
                _selectedDeviceOption = deviceOption;
        }
    }

    public override object? PreparedValue
    {
        get => _preparedOption;
        // Null is allowed; any value that is not an EnumOption throws at the cast.
        set => _preparedOption = (EnumOption?)value;
    }

    public List<EnumOption> Options { get; set; } = new();

    public override object? DefaultValue
    {
        get => _defaultOption;
        set => _defaultOption = (EnumOption?)value;
    }

    public EnumConverterInfo? ConverterInfo { get; set; }

    public override Parameter CreateCopy()
    {
        // Options gets a new list that holds the same EnumOption objects. A null ConverterInfo
        // becomes a new default EnumConverterInfo in the copy, not null.
        var to = new EnumParameter()
        {
            Options = Options.ToList(),
            _preparedOption = this._preparedOption,
            _selectedOption = this._selectedOption,
            _selectedDeviceOption = this._selectedDeviceOption,
            _defaultOption = this._defaultOption,
            _encodingCode = this._encodingCode,
            ConverterInfo = new EnumConverterInfo(ConverterInfo)
        };

        return base.CreateCopy(to);
    }
}

public class DateTimeParameter : RangedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new DateTimeParameter());
    }
}

public class DateParameter : RangedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new DateParameter());
    }
}

public class TimeParameter : RangedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new TimeParameter());
    }
}

public class StringParameter: StringBasedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new StringParameter());
    }
}
public class StreamParameter : StringBasedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new StreamParameter());
    }
}

public class IpAddressParameter : RangedParameter
{
    public override Parameter CreateCopy()
    {
        return base.CreateCopy(new IpAddressParameter());
    }
}

public class BoolParameter : Parameter
{
    private bool? _preparedValue;
    private bool? _deviceValue;
    private bool? _defaultValue;
    public override object? DeviceValue
    {
        // Reads as false when no device value is set.
        get => _deviceValue ?? false;
        // Convert.ToBoolean accepts bools, numbers (nonzero means true) and strings such as
        // "True".
        set => _deviceValue = value == null ? null : Convert.ToBoolean(value);
    }

    /// <summary>
    /// Unlike DeviceValue, an unset prepared value reads as null.
    /// </summary>
    public override object? PreparedValue
    {
        get => _preparedValue;
        set => _preparedValue = value == null ? null : Convert.ToBoolean(value);
    }

    public override object? DefaultValue
    {
        get => _defaultValue ?? false;
        // Setting null stores false; a value that is not a bool throws at the cast.
        set => _defaultValue = (bool?)value ?? false;
    }

    /// <summary>
    /// Stores nulls as given, and the DeviceValue and DefaultValue getters then report false.
    /// </summary>
    public void SetValues(bool? current, bool? defaultVal)
    {
        _deviceValue = current;
        _defaultValue = defaultVal;
    }

    public override Parameter CreateCopy()
    {
        // Copies the three backing fields directly, nulls included.
        var to = new BoolParameter()
        {
            _preparedValue = this._preparedValue,
            _deviceValue = this._deviceValue,
            _defaultValue = this._defaultValue
        };

        return base.CreateCopy(to);
    }
}
