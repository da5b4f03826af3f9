/*
 * Converts a device configuration between the JSON model types under the DeviceConfigModel alias
 * and the domain types such as DeviceParameters, ParameterCatalogue and the typed Parameter
 * subclasses. MapToDomain walks the JSON catalogue tree recursively and drops every catalogue and
 * parameter marked NONE_ACCESS. It fills each domain catalogue with parameters grouped by value
 * kind, floats first and enums last. MapToJson walks the domain tree back, sorting each parameter
 * into the list for its runtime type and turning its prepared, device and default values back into
 * typed JSON values. MapSingleParameterToJson wraps one parameter in an otherwise empty catalogue,
 * and since the class keeps no state the calls may come in any order.
 */
using DeviceConfigModel = ConfigurationEditor.DeviceCommunication.JsonModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ConfigurationEditor.DeviceCommunication.Mapping;

public static class DeviceConfigMapper
{
    /// <summary>
    /// Builds DeviceParameters from a parsed JSON config, copying the header fields one to one
    /// (FactoryNum becomes SerialNumber, HasPasswd becomes HasPassword) and mapping the algorithm
    /// and the catalogue tree. A null config throws InvalidOperationException whose message is just
    /// the parameter name. Catalogues marked NONE_ACCESS are left out here, so a later MapToJson of
    /// the result does not contain them.
    /// </summary>
    public static DeviceParameters MapToDomain(DeviceConfigModel.DeviceConfig jsonConfig)
    {
        if (jsonConfig == null)
            throw new InvalidOperationException(nameof(jsonConfig));

        var device = new DeviceParameters
        {
            DeviceName = jsonConfig.Name,
            FirmwareVersion = jsonConfig.FirmwareVersion,
            SerialNumber = jsonConfig.FactoryNum,
            HasPassword = jsonConfig.HasPasswd,
            DeviceId = jsonConfig.Id,
            Algorithm = MapAlgorithm(jsonConfig.Algorithm),
            Catalogues = MapCatalogues(jsonConfig.Catalogues)
        };

        return device;
    }

    /// <summary>
    /// Reverses MapToDomain for the header fields, and a null model throws
    /// InvalidOperationException naming the parameter. Access rights are written in one fixed form,
    /// so a catalogue read as READ_ONLY_ACCESS is written back as READ_ACCESS.
    /// </summary>
    public static DeviceConfigModel.DeviceConfig MapToJson(DeviceParameters domainModel)
    {
        if (domainModel == null)
            throw new InvalidOperationException(nameof(domainModel));

        var jsonConfig = new DeviceConfigModel.DeviceConfig
        {
            Name = domainModel.DeviceName,
            FirmwareVersion = domainModel.FirmwareVersion,
            FactoryNum = domainModel.SerialNumber,
            HasPasswd = domainModel.HasPassword,
            Id = domainModel.DeviceId,
            Algorithm = MapAlgorithmToJson(domainModel.Algorithm),
            Catalogues = MapCataloguesToJson(domainModel.Catalogues)
        };

        return jsonConfig;
    }
    
    /// <summary>
    /// Wraps one parameter in a catalogue that has no name and no access rights, with every list
    /// null except the one for the parameter's type, which holds that single mapped value.
    /// MapCatalogueToJson differs here, because it gives every list an empty instance. A null
    /// parameter matches no case and reaches the default branch, where GetType throws
    /// NullReferenceException.
    /// </summary>
    public static DeviceConfigModel.Catalogue MapSingleParameterToJson(Parameter parameter)
    {
        var catalogue = new DeviceConfigModel.Catalogue
            {
                Name = null,
                AccessRights = null,
                Catalogues = null,
                Floats = null,
                FloatFixPoints = null,
                Unsigneds = null,
                Signeds = null,
                DateTimes = null,
                Dates = null,
                Times = null,
                Strings = null,
                Streams = null,
                IpAddrs = null,
                Bools = null,
                Enums = null,
            };
        
        // Type patterns are tested top to bottom and the first match wins, so if one parameter
        // class derives from another, the derived case has to stay above its base.
        switch (parameter)
        {
            case FloatParameter p:
                catalogue.Floats = new List<DeviceConfigModel.FloatValue> { MapFloatParameter(p) };
                break;
                
            case FloatFixPointParameter p:
                catalogue.FloatFixPoints =
                    new List<DeviceConfigModel.FloatFixPointValue> { MapFloatFixPointParameter(p) };
                break;
                
            case UnsignedParameter p:
                catalogue.Unsigneds = new List<DeviceConfigModel.UnsignedValue> { MapUnsignedParameter(p) };
                break;
                
            case SignedParameter p:
                catalogue.Signeds = new List<DeviceConfigModel.SignedValue> { MapSignedParameter(p) };
                break;
                
            case DateTimeParameter p:
                catalogue.DateTimes = new List<DeviceConfigModel.DateTimeValue> { MapDateTimeParameter(p) };
                break;
                
            case DateParameter p:
                catalogue.Dates = new List<DeviceConfigModel.DateValue> { MapDateParameter(p) };
                break;
                
            case TimeParameter p:
                catalogue.Times = new List<DeviceConfigModel.TimeValue> { MapTimeParameter(p) };
                break;
                
            case StringParameter p:
                catalogue.Strings = new List<DeviceConfigModel.StringValue> { MapStringParameter(p) };
                break;
                
            case StreamParameter p:
                catalogue.Streams = new List<DeviceConfigModel.StreamValue> { MapStreamParameter(p) };
                break;
                
            case IpAddressParameter p:
                catalogue.IpAddrs = new List<DeviceConfigModel.IpAddrValue> { MapIpAddressParameter(p) };
                break;
                
            case BoolParameter p:
                catalogue.Bools = new List<DeviceConfigModel.BoolValue> { MapBoolParameter(p) };
                break;
                
            case EnumParameter p:
                catalogue.Enums = new List<DeviceConfigModel.EnumValue> { MapEnumParameter(p) };
                break;
                
            // Any Parameter subclass not listed above throws, and the message includes the runtime
            // type name.
            default:
                throw new InvalidOperationException($"Неизвестный тип параметра: {parameter.GetType().Name}");
        }
        
        return catalogue;
    }

    /// <summary>
    /// Appends factory(item) for each item in source whose AccessRights property, read by
    /// reflection on T, is not NONE_ACCESS. If T has no AccessRights property, or the value is null
    /// or not a string, the fallback makes the item count as NONE_ACCESS and it is skipped. A null
    /// source adds nothing, and added items keep their source order.
    /// </summary>
    internal static void Add<T>(ParameterCatalogue catalogue, List<T>? source, Func<T, Parameter> factory)
        where T : class
    {
        if (source == null) return;
        foreach (var item in source)
        {
            // Example: an item with "READ_WRITE_ACCESS" is added, while one with a null
            // AccessRights becomes "NONE_ACCESS" and is dropped. The filters in MapCatalogues and
            // AddEnum compare directly instead, so a null there passes.
            var access = typeof(T).GetProperty("AccessRights")?.GetValue(item) as string ?? "NONE_ACCESS";
            if (access != "NONE_ACCESS")
                catalogue.Parameters.Add(factory(item));
        }
    }

    /// <summary>
    /// Copies the JSON Modbus descriptor (Addr to Address, plus SizeBytes) into a domain
    /// ModbusDescriptor, and a null input stays null. MapModbusDescToJson performs the reverse
    /// copy.
    /// </summary>
    internal static ModbusDescriptor? MapModbusDesc(DeviceConfigModel.ModbusDesc? jsonModbus)
    {
        if (jsonModbus == null)
            return null;

        return new ModbusDescriptor
        {
            Address = jsonModbus.Addr,
            SizeBytes = jsonModbus.SizeBytes
        };
    }

    /// <summary>
    /// Maps JSON access strings to AccessRights, and both READ_ACCESS and READ_ONLY_ACCESS give
    /// ReadOnly. Matching is exact and case-sensitive, so any other string falls to None, including
    /// null or a lower-case form such as read_access.
    /// </summary>
    internal static AccessRights ParseAccessRights(string accessRights)
    {
        return accessRights switch
        {
            "NONE_ACCESS" => AccessRights.None,
            "READ_ACCESS" => AccessRights.ReadOnly,
            "READ_ONLY_ACCESS" => AccessRights.ReadOnly,
            "READ_WRITE_ACCESS" => AccessRights.ReadWrite,
            _ => AccessRights.None
        };
    }

    /// <summary>
    /// Copies the four algorithm fields, and a missing algorithm stays null in the domain model.
    /// </summary>
    private static DeviceAlgorithm? MapAlgorithm(DeviceConfigModel.AlgorithmInfo? jsonAlgorithm)
    {
        if (jsonAlgorithm == null)
            return null;

        return new DeviceAlgorithm
        {
            Name = jsonAlgorithm.Name,
            Group = jsonAlgorithm.Group,
            Number = jsonAlgorithm.Number,
            Version = jsonAlgorithm.Version
        };
    }

    /// <summary>
    /// Skips catalogues whose AccessRights is exactly NONE_ACCESS; one with a null AccessRights is
    /// kept and later parsed as None. Recursion runs through MapCatalogue, which calls back here
    /// for child catalogues, so the filter applies at every depth and a dropped catalogue takes its
    /// whole subtree with it. Null input gives an empty list.
    /// </summary>
    private static List<ParameterCatalogue> MapCatalogues(List<DeviceConfigModel.Catalogue>? jsonCatalogues)
    {
        if (jsonCatalogues == null)
            return new List<ParameterCatalogue>();

        return jsonCatalogues.Where(c => c.AccessRights != "NONE_ACCESS")
            .Select(MapCatalogue)
            .ToList();
    }

    /// <summary>
    /// Builds one domain catalogue in this order: name, parsed access rights, child catalogues,
    /// then parameters. Children and Parameters are always set to a list, never left null.
    /// </summary>
    private static ParameterCatalogue MapCatalogue(DeviceConfigModel.Catalogue jsonCatalogue)
    {
        var catalogue = new ParameterCatalogue
        {
            Name = jsonCatalogue.Name,
            AccessRights = ParseAccessRights(jsonCatalogue.AccessRights)
        };

        if (jsonCatalogue.Catalogues != null)
        {
            catalogue.Children = MapCatalogues(jsonCatalogue.Catalogues);
        }
        else
            catalogue.Children = new List<ParameterCatalogue>();

        // Parameters has to exist before the Add calls below, which append to it.
        catalogue.Parameters = new List<Parameter>();

        // The call order sets the order of Parameters: all floats, then fixed-point, unsigned,
        // signed, date-time, date, time, string, stream, IP address and bool values, with enums
        // last. Within each kind the order follows the JSON list, and each factory passes the same
        // JSON item p to both chained Set calls.
        Add(catalogue, jsonCatalogue.Floats, p => new FloatParameter().SetCommon(p).SetRangedValues(p));
        Add(catalogue, jsonCatalogue.FloatFixPoints,
            p => new FloatFixPointParameter().SetCommon(p).SetRangedValues(p));
        Add(catalogue, jsonCatalogue.Unsigneds, p => new UnsignedParameter().SetCommon(p).SetRangedValues(p));
        Add(catalogue, jsonCatalogue.Signeds, p => new SignedParameter().SetCommon(p).SetRangedValues(p));
        Add(catalogue, jsonCatalogue.DateTimes, p => new DateTimeParameter().SetCommon(p).SetRangedValues(p));
        Add(catalogue, jsonCatalogue.Dates, p => new DateParameter().SetCommon(p).SetRangedValues(p));
        Add(catalogue, jsonCatalogue.Times, p => new TimeParameter().SetCommon(p).SetRangedValues(p));
        // Strings also carry EncodingCode, which the initializer sets before the chained calls
        // run.
        Add(catalogue, jsonCatalogue.Strings,
            p => new StringParameter { EncodingCode = p.EncodingCode }.SetCommon(p).SetStringValues(p));
        Add(catalogue, jsonCatalogue.Streams, p => new StreamParameter().SetCommon(p).SetStringValues(p));
        Add(catalogue, jsonCatalogue.IpAddrs, p => new IpAddressParameter().SetCommon(p).SetRangedValues(p));
        Add(catalogue, jsonCatalogue.Bools, p => new BoolParameter().SetCommon(p).SetBoolValues(p));

        // Enums go through AddEnum instead of Add because they also need converter info and option
        // lists.
        AddEnum(catalogue, jsonCatalogue);
        
        return catalogue;
    }

    /// <summary>
    /// Appends one EnumParameter per JSON enum whose AccessRights is not exactly NONE_ACCESS. Each
    /// one gets its encoding code, a copy of the converter when there is one, the option list, and
    /// default and selected options when present. A null Enums list adds nothing.
    /// </summary>
    internal static void AddEnum(ParameterCatalogue catalogue, DeviceConfigModel.Catalogue jsonCatalogue)
    {
        if (jsonCatalogue.Enums != null)
        {
            foreach (var jsonParam in jsonCatalogue.Enums.Where(p => p.AccessRights != "NONE_ACCESS"))
            {
                var parameter = new EnumParameter
                {
                    EncodingCode = jsonParam.EncodingCode,
                    ConverterInfo = jsonParam.EnumConverter is null
                        ? null
                        : new EnumConverterInfo
                        {
                            EnumSize = jsonParam.EnumConverter.EnumSize,
                            MaxValue = jsonParam.EnumConverter.MaxVal,
                            MinValue = jsonParam.EnumConverter.MinVal,
                            FirstStringIndex = jsonParam.EnumConverter.FirstStringIndex,
                            IsNumericalEnum = jsonParam.EnumConverter.IsNumericalEnum,
                        },
                }.SetCommon(jsonParam);

                // Options are taken from Data.Entries in order, so two entries give two options in
                // the same order. If Data or Entries is null the result is an empty list, so
                // Options is never null afterwards.
                parameter.Options = jsonParam.Data?.Entries?
                                        .Select(e => new EnumOption
                                        {
                                            Label = e.Label,
                                            Value = e.Value,
                                        })
                                        .ToList()
                                    ?? new List<EnumOption>();

                // DefaultOption is left unset when the JSON has no default entry.
                if (jsonParam.Data?.Default is not null)
                {
                    parameter.DefaultOption = new EnumOption
                    {
                        Label = jsonParam.Data.Default.Label,
                        Value = jsonParam.Data.Default.Value,
                    };
                }

                // The selected entry is copied into two separate EnumOption objects,
                // SelectedOption and SelectedDeviceOption, so changing the fields of one object
                // later does not change the other.
                if (jsonParam.Data?.Selected is not null)
                {
                    parameter.SelectedOption = new EnumOption
                    {
                        Label = jsonParam.Data.Selected.Label,
                        Value = jsonParam.Data.Selected.Value,
                    };
                    parameter.SelectedDeviceOption = new EnumOption
                    {
                        Label = jsonParam.Data.Selected.Label,
                        Value = jsonParam.Data.Selected.Value,
                    };
                }

                catalogue.Parameters.Add(parameter);
            }
        }
    }

    /// <summary>
    /// Copies the four algorithm fields back to JSON, and a null algorithm stays null.
    /// </summary>
    private static DeviceConfigModel.AlgorithmInfo? MapAlgorithmToJson(DeviceAlgorithm? domainAlgorithm)
    {
        if (domainAlgorithm == null)
            return null;

        return new DeviceConfigModel.AlgorithmInfo
        {
            Name = domainAlgorithm.Name,
            Group = domainAlgorithm.Group,
            Number = domainAlgorithm.Number,
            Version = domainAlgorithm.Version
        };
    }

    /// <summary>
    /// Maps each domain catalogue in order with no access filtering, so a catalogue holding
    /// AccessRights.None is still written out. Null input gives an empty list, so despite the
    /// nullable return type this method does not return null.
    /// </summary>
    private static List<DeviceConfigModel.Catalogue>? MapCataloguesToJson(List<ParameterCatalogue>? domainCatalogues)
    {
        if (domainCatalogues == null)
            return new List<DeviceConfigModel.Catalogue>();

        return domainCatalogues.Select(MapCatalogueToJson).ToList();
    }

    /// <summary>
    /// Every value list starts out empty, so the written catalogue has all its lists present even
    /// when they hold no values.
    /// </summary>
    private static DeviceConfigModel.Catalogue MapCatalogueToJson(ParameterCatalogue domainCatalogue)
    {
        var jsonCatalogue = new DeviceConfigModel.Catalogue
        {
            Name = domainCatalogue.Name,
            AccessRights = FormatAccessRights(domainCatalogue.AccessRights),
            Catalogues = domainCatalogue.Children != null && domainCatalogue.Children.Any()
                ? MapCataloguesToJson(domainCatalogue.Children)
                : new List<DeviceConfigModel.Catalogue>(),
            Floats = new List<DeviceConfigModel.FloatValue>(),
            FloatFixPoints = new List<DeviceConfigModel.FloatFixPointValue>(),
            Unsigneds = new List<DeviceConfigModel.UnsignedValue>(),
            Signeds = new List<DeviceConfigModel.SignedValue>(),
            DateTimes = new List<DeviceConfigModel.DateTimeValue>(),
            Dates = new List<DeviceConfigModel.DateValue>(),
            Times = new List<DeviceConfigModel.TimeValue>(),
            Strings = new List<DeviceConfigModel.StringValue>(),
            Streams = new List<DeviceConfigModel.StreamValue>(),
            IpAddrs = new List<DeviceConfigModel.IpAddrValue>(),
            Bools = new List<DeviceConfigModel.BoolValue>(),
            Enums = new List<DeviceConfigModel.EnumValue>()
        };

        // Each parameter goes into the list for its runtime type, and order within each type is
        // kept. The switch has no default case, so a parameter of any other type is silently left
        // out rather than throwing as in MapSingleParameterToJson.
        foreach (var parameter in domainCatalogue.Parameters)
            switch (parameter)
            {
                case FloatParameter param:
                    jsonCatalogue.Floats.Add(MapFloatParameter(param));
                    break;
                
                case FloatFixPointParameter param:
                    jsonCatalogue.FloatFixPoints.Add(MapFloatFixPointParameter(param));
                    break;
                
                case UnsignedParameter param:
                    jsonCatalogue.Unsigneds.Add(MapUnsignedParameter(param));
                    break;
                
                case SignedParameter param:
                    jsonCatalogue.Signeds.Add(MapSignedParameter(param));
                    break;
                
                case DateTimeParameter param:
                    jsonCatalogue.DateTimes.Add(MapDateTimeParameter(param));
                    break;
                
                case DateParameter param:
                    jsonCatalogue.Dates.Add(MapDateParameter(param));
                    break;
                
                case TimeParameter param:
                    jsonCatalogue.Times.Add(MapTimeParameter(param));
                    break;
                
                case StringParameter param:
                    jsonCatalogue.Strings.Add(MapStringParameter(param));
                    break;
                
                case StreamParameter param:
                    jsonCatalogue.Streams.Add(MapStreamParameter(param));
                    break;
                
                case IpAddressParameter param:
                    jsonCatalogue.IpAddrs.Add(MapIpAddressParameter(param));
                    break;
                
                case BoolParameter param:
                    jsonCatalogue.Bools.Add(MapBoolParameter(param));
                    break;
                
                case EnumParameter param:
                    jsonCatalogue.Enums.Add(MapEnumParameter(param));
                    break;
            }

        return jsonCatalogue;
    }

    /// <summary>
    /// Reverses ParseAccessRights for the three named values. ReadOnly is always written as
    /// READ_ACCESS, and any other enum value as NONE_ACCESS.
    /// </summary>
    private static string FormatAccessRights(AccessRights accessRights)
    {
        return accessRights switch
        {
            AccessRights.None => "NONE_ACCESS",
            AccessRights.ReadOnly => "READ_ACCESS",
            AccessRights.ReadWrite => "READ_WRITE_ACCESS",
            _ => "NONE_ACCESS"
        };
    }

    /// <summary>
    /// Copies Address back to Addr along with SizeBytes, and a null descriptor stays null.
    /// </summary>
    private static DeviceConfigModel.ModbusDesc? MapModbusDescToJson(ModbusDescriptor? domainModbus)
    {
        if (domainModbus == null)
            return null;

        return new DeviceConfigModel.ModbusDesc
        {
            Addr = domainModbus.Address,
            SizeBytes = domainModbus.SizeBytes
        };
    }

    /// <summary>
    /// Value is the prepared value when it is a non-empty string and the device value otherwise,
    /// and DefaultValue falls back to the device value in the same way. Only string contents count:
    /// a value stored as another type reads as null through "as string" and falls through to the
    /// fallback. Parsing uses the invariant culture, so "1.5" gives 1.5, while a comma is taken as
    /// a group separator and not as a decimal point.
    /// </summary>
    private static DeviceConfigModel.FloatValue MapFloatParameter(FloatParameter param)
    {
        return new DeviceConfigModel.FloatValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableDouble(param.PreparedValue as string, param.DeviceValue as string),
            DefaultValue = ParseNullableDouble(param.DefaultValue as string, param.DeviceValue as string),
            MinValue = ParseNullableDouble(param.MinValue),
            MaxValue = ParseNullableDouble(param.MaxValue),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Uses the same conversion and fallbacks as MapFloatParameter, and only the target JSON type
    /// differs.
    /// </summary>
    private static DeviceConfigModel.FloatFixPointValue MapFloatFixPointParameter(FloatFixPointParameter param)
    {
        return new DeviceConfigModel.FloatFixPointValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableDouble(param.PreparedValue as string, param.DeviceValue as string),
            DefaultValue = ParseNullableDouble(param.DefaultValue as string, param.DeviceValue as string),
            MinValue = ParseNullableDouble(param.MinValue),
            MaxValue = ParseNullableDouble(param.MaxValue),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Unlike the double path, ulong.TryParse is called here without a culture or style, so it uses
    /// the current culture with integer style only. Input such as "-5", "3.0" or a number above
    /// ulong.MaxValue therefore gives null.
    /// </summary>
    private static DeviceConfigModel.UnsignedValue MapUnsignedParameter(UnsignedParameter param)
    {
        return new DeviceConfigModel.UnsignedValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableULong(param.PreparedValue as string, param.DeviceValue as string),
            DefaultValue = ParseNullableULong(param.DefaultValue as string, param.DeviceValue as string),
            MinValue = ParseNullableULong(param.MinValue),
            MaxValue = ParseNullableULong(param.MaxValue),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Works like the unsigned path but parses to long, so "-5" becomes -5 and only values beyond
    /// the long range give null.
    /// </summary>
    private static DeviceConfigModel.SignedValue MapSignedParameter(SignedParameter param)
    {
        return new DeviceConfigModel.SignedValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableLong(param.PreparedValue as string, param.DeviceValue as string),
            DefaultValue = ParseNullableLong(param.DefaultValue as string, param.DeviceValue as string),
            MinValue = ParseNullableLong(param.MinValue),
            MaxValue = ParseNullableLong(param.MaxValue),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Date-time values pass through as text without parsing. When both the chosen value and its
    /// fallback are null or empty, ParseNullableString turns the field into an empty string rather
    /// than null, and the same holds for MinValue and MaxValue.
    /// </summary>
    private static DeviceConfigModel.DateTimeValue MapDateTimeParameter(DateTimeParameter param)
    {
        return new DeviceConfigModel.DateTimeValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableString(param.PreparedValue as string, param.DeviceValue as string),
            DefaultValue = ParseNullableString(param.DefaultValue as string, param.DeviceValue as string),
            MinValue = ParseNullableString(param.MinValue),
            MaxValue = ParseNullableString(param.MaxValue),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Uses the same text pass-through as MapDateTimeParameter, with empty strings when nothing is
    /// set.
    /// </summary>
    private static DeviceConfigModel.DateValue MapDateParameter(DateParameter param)
    {
        return new DeviceConfigModel.DateValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableString(param.PreparedValue as string, param.DeviceValue as string),
            DefaultValue = ParseNullableString(param.DefaultValue as string, param.DeviceValue as string),
            MinValue = ParseNullableString(param.MinValue),
            MaxValue = ParseNullableString(param.MaxValue),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Uses the same text pass-through as MapDateTimeParameter, with empty strings when nothing is
    /// set.
    /// </summary>
    private static DeviceConfigModel.TimeValue MapTimeParameter(TimeParameter param)
    {
        return new DeviceConfigModel.TimeValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableString(param.PreparedValue as string, param.DeviceValue as string),
            DefaultValue = ParseNullableString(param.DefaultValue as string, param.DeviceValue as string),
            MinValue = ParseNullableString(param.MinValue),
            MaxValue = ParseNullableString(param.MaxValue),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Uses ToString() rather than "as string", so a stored value of any non-null type is written
    /// in its text form instead of falling back to the device value. MinValue and MaxValue are
    /// always null for strings.
    /// </summary>
    private static DeviceConfigModel.StringValue MapStringParameter(StringParameter param)
    {
        return new DeviceConfigModel.StringValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableString(param.PreparedValue?.ToString(), param.DeviceValue?.ToString()),
            DefaultValue = ParseNullableString(param.DefaultValue?.ToString(), param.DeviceValue?.ToString()),
            MinValue = null,
            MaxValue = null,
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            EncodingCode = param.EncodingCode,
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Converts streams the same way as MapStringParameter but has no EncodingCode to copy.
    /// </summary>
    private static DeviceConfigModel.StreamValue MapStreamParameter(StreamParameter param)
    {
        return new DeviceConfigModel.StreamValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableString(param.PreparedValue?.ToString(), param.DeviceValue?.ToString()),
            DefaultValue = ParseNullableString(param.DefaultValue?.ToString(), param.DeviceValue?.ToString()),
            MinValue = null,
            MaxValue = null,
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// IP addresses stay as text like dates, and a field becomes an empty string when neither value
    /// nor fallback is set.
    /// </summary>
    private static DeviceConfigModel.IpAddrValue MapIpAddressParameter(IpAddressParameter param)
    {
        return new DeviceConfigModel.IpAddrValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = ParseNullableString(param.PreparedValue as string, param.DeviceValue as string),
            DefaultValue = ParseNullableString(param.DefaultValue as string, param.DeviceValue as string),
            MinValue = ParseNullableString(param.MinValue),
            MaxValue = ParseNullableString(param.MaxValue),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Value takes the prepared value when it is non-null and the device value otherwise, and it
    /// becomes null unless that object is a boxed bool. DefaultValue has no device fallback, unlike
    /// the other kinds.
    /// </summary>
    private static DeviceConfigModel.BoolValue MapBoolParameter(BoolParameter param)
    {
        return new DeviceConfigModel.BoolValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            Value = (param.PreparedValue ?? param.DeviceValue) as bool?,
            DefaultValue = param.DefaultValue as bool?,
            MinValue = null,
            MaxValue = null,
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            OrderNumber = param.OrderNumber
        };
    }

    /// <summary>
    /// Default comes from DefaultOption, then from DeviceValue, and otherwise is an empty entry.
    /// Selected comes from PreparedOption, then SelectedOption, then DeviceValue, and otherwise is
    /// an empty entry. DeviceValue is cast to EnumOption, so a non-null DeviceValue of another type
    /// throws InvalidCastException, and Options is enumerated directly, so a null Options throws.
    /// </summary>
    private static DeviceConfigModel.EnumValue MapEnumParameter(EnumParameter param)
    {
        var result = new DeviceConfigModel.EnumValue
        {
            Name = param.Name,
            AccessRights = FormatAccessRights(param.AccessRights),
            DesiredView = param.DesiredView,
            Suffix = param.Suffix,
            OrderNumber = param.OrderNumber,
            ModbusDesc = MapModbusDescToJson(param.ModbusInfo),
            EncodingCode = param.EncodingCode,
            EnumConverter = param.ConverterInfo is null
                ? null
                : new DeviceConfigModel.EnumConverter
                {
                    EnumSize = param.ConverterInfo.EnumSize,
                    MaxVal = param.ConverterInfo.MaxValue,
                    MinVal = param.ConverterInfo.MinValue,
                    FirstStringIndex = param.ConverterInfo.FirstStringIndex,
                    IsNumericalEnum = param.ConverterInfo.IsNumericalEnum,
                },
            Data = new DeviceConfigModel.EnumValueData
            {
                Entries = param.Options.Select(o => new DeviceConfigModel.EnumEntry
                    {
                        Label = o.Label,
                        Value = o.Value,
                    })
                    .ToList(),
                Default = param.DefaultOption is not null
                    ? new DeviceConfigModel.EnumEntry
                    {
                        Label = param.DefaultOption.Label,
                        Value = param.DefaultOption.Value
                    }
                    : param.DeviceValue is null
                        ? new DeviceConfigModel.EnumEntry()
                        : new DeviceConfigModel.EnumEntry
                        {
                            Label = ((EnumOption)param.DeviceValue).Label,
                            Value = ((EnumOption)param.DeviceValue).Value
                        },
                Selected = (param.PreparedOption ?? param.SelectedOption) is { } selected
                    ? new DeviceConfigModel.EnumEntry
                    {
                        Label = selected.Label,
                        Value = selected.Value
                    }
                    : param.DeviceValue is null
                        ? new DeviceConfigModel.EnumEntry()
                        : new DeviceConfigModel.EnumEntry
                        {
                            Label = ((EnumOption)param.DeviceValue).Label,
                            Value = ((EnumOption)param.DeviceValue).Value
                        },
            },
        };
        
        // EntriesCount repeats the length of the list, so three options give an EntriesCount of 3.
        if (result.Data.Entries != null)
        {
            result.Data.EntriesCount = result.Data.Entries.Count;
        }

        return result;
    }

    /// <summary>
    /// Returns value, or defValue when value is null or empty, or an empty string when both are, so
    /// it never returns null despite the nullable type. For example, (null, "12:00") gives "12:00"
    /// and ("", null) gives "".
    /// </summary>
    private static string? ParseNullableString(string? value, string? defValue = null)
    {
        if (string.IsNullOrEmpty(value))
            value = defValue;

        if (string.IsNullOrEmpty(value))
            return string.Empty;

        return value;
    }

    /// <summary>
    /// Uses the same fallback as ParseNullableString, but both-empty input and unparsable text give
    /// null. NumberStyles.Any with the invariant culture accepts signs, exponents, a dot as decimal
    /// point and surrounding spaces, so " -1.5e2 " gives -150.
    /// </summary>
    private static double? ParseNullableDouble(string? value, string? defValue = null)
    {
        if (string.IsNullOrEmpty(value))
            value = defValue;

        if (string.IsNullOrEmpty(value))
            return null;

        if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
            return result;

        return null;
    }

    /// <summary>
    /// The fallback is used only for empty input, not for text that fails to parse. So ("", "42")
    /// gives 42, while ("abc", "42") gives null.
    /// </summary>
    private static ulong? ParseNullableULong(string? value, string? defValue = null)
    {
        if (string.IsNullOrEmpty(value))
            value = defValue;

        if (string.IsNullOrEmpty(value))
            return null;

        if (ulong.TryParse(value, out var result))
            return result;

        return null;
    }

    /// <summary>
    /// Applies the same fallback rule to long values, so ("", "-7") gives -7 and ("x", "-7") gives
    /// null.
    /// </summary>
    private static long? ParseNullableLong(string? value, string? defValue = null)
    {
        if (string.IsNullOrEmpty(value))
            value = defValue;

        if (string.IsNullOrEmpty(value))
            return null;

        if (long.TryParse(value, out var result))
            return result;

        return null;
    }
}
