// Reads a device's configuration as the editor does, and optionally writes one parameter:
//   tcp <ip> [port] [password] | rtu <serial port> [slave id] [password]  [--set <parameter name>=<value>]
using System.Runtime.InteropServices;
using System.Text.Json;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;
using ConfigurationEditor.DeviceCommunication.JsonModels;
using ConfigurationEditor.DeviceCommunication.Mapping;

int setAt = Array.IndexOf(args, "--set");
string? assignment = setAt >= 0 && setAt + 1 < args.Length ? args[setAt + 1] : null;
string[] rest = setAt >= 0 ? args.Take(setAt).Concat(args.Skip(setAt + 2)).ToArray() : args;
// Usage and exit code 2 when there are fewer than two positionals, the transport is neither tcp
// nor rtu, or --set has no following argument containing '='. A trailing "--set" leaves assignment
// null, so the last test is true.
if (rest.Length < 2 || rest[0] is not ("tcp" or "rtu") || (setAt >= 0 && assignment?.Contains('=') != true))
{
    Console.Error.WriteLine("usage: ReadDevice tcp <ip> [port] [password] | rtu <serial port> [slave id] [password] [--set <name>=<value>]");
    return 2;
}

bool tcp = rest[0] == "tcp";
// The password is the fourth positional for both transports, so giving one also means giving the
// port or slave id explicitly.
string password = rest.Length > 3 ? rest[3] : string.Empty;
// Both structures are created because each ternary below names both variables, and a ref argument
// must be definitely assigned.
var devTcp = CsDevTcp.Create();
var devRtu = CsDevRtu.Create();
try
{
    CsDevLogger.SetLogLevel(CsDevLogLevel.LogInfo);
    // Check turns any nonzero status into a CsDevException, which the catch at the bottom turns
    // into exit code 1.
    Check(tcp
        ? CsDevNative.csdev_find_dev_tcp(rest[1], rest.Length > 2 ? int.Parse(rest[2]) : DeviceConstants.DefaultPort, ref devTcp)
        : CsDevNative.csdev_find_dev_rtu(rest[1], DeviceConstants.DefaultBaud, DeviceConstants.DefaultParity,
            DeviceConstants.DefaultDataBit, DeviceConstants.DefaultStopBit,
            rest.Length > 2 ? int.Parse(rest[2]) : DeviceConstants.DefaultSlaveId, ref devRtu), "find the device");
    var info = tcp ? DeviceInfo.FromNative(devTcp) : DeviceInfo.FromNative(devRtu);
    Console.WriteLine($"{info}, factory name: {info.GetFactoryName()}");

    // The returned config handle is only an input to the read-all call. The finally below frees it
    // whether or not that call returns normally.
    nint config = tcp
        ? CsDevNative.csdev_read_device_config_json_tcp(devTcp, password, out int res)
        : CsDevNative.csdev_read_device_config_json_rtu(devRtu, password, out res);
    Check(res, "read the configuration");
    nint all;
    try
    {
        all = tcp
            ? CsDevNative.csdev_read_all_device_config_parameters_json_tcp(devTcp, config, out res)
            : CsDevNative.csdev_read_all_device_config_parameters_json_rtu(devRtu, config, out res);
    }
    finally
    {
        CsDevNative.csdev_free_device_config_json(config);
    }

    string json;
    try
    {
        // Check sits inside the try so the text is freed even when res reports a failure. The zero
        // test skips freeing when no text came back.
        Check(res, "read all parameters");
        json = Marshal.PtrToStringUTF8(all) ?? string.Empty;
    }
    finally
    {
        if (all != 0)
            CsDevNative.csdev_free_device_config_json(all);
    }

    var device = DeviceConfigMapper.MapToDomain(JsonSerializer.Deserialize<DeviceConfig>(json)!);
    // CollectParameters names each parameter by its path, such as "Setpoint.Settings", so a --set
    // name must use that form. The match below is exact and case-sensitive.
    var parameters = device.CollectParameters();
    foreach (var parameter in parameters)
        Console.WriteLine($"{parameter.Name} = {parameter.DeviceValue} {parameter.Suffix}");

    if (assignment != null)
    {
        string[] pair = assignment.Split('=', 2);
        string name = pair[0], value = pair[1];
        var parameter = parameters.FirstOrDefault(p => p.Name == name);
        if (parameter == null)
        {
            Console.Error.WriteLine($"no parameter named {name}");
            return 2;
        }

        // An enum parameter accepts either an option's label or its numeric value, for example
        // "Mode.Settings=Heat". When neither matches, PreparedValue becomes null. Other parameter
        // types take the raw text.
        parameter.PreparedValue = parameter is EnumParameter e
            ? e.Options.FirstOrDefault(o => o.Label == value || o.Value.ToString() == value)
            : value;
        // Only the edited parameter is serialized, alone in its list, and written with one call.
        string paramJson = JsonSerializer.Serialize(DeviceConfigMapper.MapSingleParameterToJson(parameter));
        Console.WriteLine($"sent: {paramJson}");
        int written = tcp
            ? CsDevNative.csdev_write_device_config_parameter_json_tcp(devTcp, paramJson)
            : CsDevNative.csdev_write_device_config_parameter_json_rtu(devRtu, paramJson);
        // The raw status is printed before Check, so it shows even when the write fails.
        Console.WriteLine($"result: {written}");
        Check(written, "write the parameter");
    }

    return 0;
}
catch (CsDevException e)
{
    Console.Error.WriteLine($"{e.Message} (error {e.ErrorCode})");
    return 1;
}

static void Check(int res, string what)
{
    if (res != 0)
        throw new CsDevException($"could not {what}", res);
}
