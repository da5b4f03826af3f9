/*
 * Drives the csdev functions through CsDevNative against one device whose state lives in the
 * process. The tests cover finding TCP and RTU devices, reading the configuration handle and then
 * all parameters as JSON, writing one parameter, applying a whole configuration, changing the
 * password and converting a program file. The helpers FindTcp, Take and ReadAll wrap the find,
 * read, read-all and free sequence. Each helper frees what the library returns in a finally. Tests
 * that change the device's configuration or password restore it in finally blocks, so the other
 * tests see the values from device.json.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text.Json;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;
using ConfigurationEditor.DeviceCommunication.JsonModels;
using ConfigurationEditor.DeviceCommunication.Mapping;

namespace ConfigurationEditor.DeviceCommunication.Tests;

/// <summary>
/// Runs against the stand-in csdev.dll and its device.json, whose state lives in the process, so
/// every test that touches it stays in this class and leaves it as it found it.
/// </summary>
public class CsDevNativeTests
{
    private static readonly ConcurrentQueue<string> Reported = new();
    /// <summary>
    /// The delegate is kept in a static field so it stays reachable for as long as the native
    /// library may call it. The queue keeps the messages in arrival order.
    /// </summary>
    private static readonly CsDevNative.LogCallback Recorder = (_, message) => Reported.Enqueue(message);

    private static CsDevTcp FindTcp()
    {
        var dev = CsDevTcp.Create();
        Assert.Equal(0, CsDevNative.csdev_find_dev_tcp("192.0.2.20", DeviceConstants.DefaultPort, ref dev));
        return dev;
    }

    /// <summary>
    /// Reads a text the library hands back, then frees it.
    /// </summary>
    private static string Take(nint text, int res)
    {
        // The status is asserted before the try, so a failed call is neither read nor freed.
        Assert.Equal(0, res);
        try
        {
            return Marshal.PtrToStringUTF8(text)!;
        }
        finally
        {
            CsDevNative.csdev_free_device_config_json(text);
        }
    }

    private static string ReadAll(CsDevTcp dev, string password)
    {
        // The configuration handle is freed only after read-all has used it. Take frees the
        // returned text first, then this finally frees the handle.
        nint config = CsDevNative.csdev_read_device_config_json_tcp(dev, password, out int res);
        Assert.Equal(0, res);
        try
        {
            return Take(CsDevNative.csdev_read_all_device_config_parameters_json_tcp(dev, config, out res), res);
        }
        finally
        {
            CsDevNative.csdev_free_device_config_json(config);
        }
    }

    private static DeviceParameters Map(string json) =>
        DeviceConfigMapper.MapToDomain(JsonSerializer.Deserialize<DeviceConfig>(json)!);

    [Fact]
    public void TcpDeviceIsFoundReadAndWritten()
    {
        var dev = FindTcp();
        var info = DeviceInfo.FromNative(dev);

        Assert.True(CsDevNative.csdev_tcp_is_online(dev));
        // A single tuple compares every field at once, so a failure shows the whole set of values
        // read from the device.
        Assert.Equal(("Demo controller", "2.4.1", "SN-000123", "demo-0001", "Boiler control", false, "192.0.2.20", 502),
            (info.Name, info.FirmwareVersion, info.FactoryNumber, info.Id, info.Algorithm.Name, info.HasPassword, info.IpAddress, info.Port));
        // Collected names carry their catalogue, for example "Setpoint.Settings", not the bare
        // name.
        var setpoint = Map(ReadAll(dev, string.Empty)).CollectParameters().Single(p => p.Name == "Setpoint.Settings");
        setpoint.PreparedValue = "22";
        string paramJson = JsonSerializer.Serialize(DeviceConfigMapper.MapSingleParameterToJson(setpoint));
        Assert.Equal(0, CsDevNative.csdev_write_device_config_parameter_json_tcp(dev, paramJson));

        var none = CsDevTcp.Create();
        // An empty address makes find return a nonzero status.
        Assert.NotEqual(0, CsDevNative.csdev_find_dev_tcp(string.Empty, DeviceConstants.DefaultPort, ref none));
    }

    [Fact]
    public void AppliedConfigurationIsReadBack()
    {
        var dev = FindTcp();
        string original = ReadAll(dev, string.Empty);
        var device = Map(original);
        // Single requires the first catalogue to hold exactly one UnsignedParameter, which is
        // Interval in device.json.
        device.Catalogues[0].Parameters.OfType<UnsignedParameter>().Single().PreparedValue = "90";
        try
        {
            string changed = JsonSerializer.Serialize(DeviceConfigMapper.MapToJson(device));
            Assert.Equal(0, CsDevNative.csdev_apply_device_config_from_json_string_tcp(dev, changed));

            Assert.Equal("90", Map(ReadAll(dev, string.Empty)).CollectParameters().Single(p => p.Name == "Interval.Settings").DeviceValue);
        }
        finally
        {
            // The original JSON is applied again without an assert, so an earlier assertion
            // failure is the one that gets reported.
            CsDevNative.csdev_apply_device_config_from_json_string_tcp(dev, original);
        }
    }

    [Fact]
    public void ChangedPasswordGuardsReadAndReboot()
    {
        var dev = FindTcp();
        Assert.Equal(0, CsDevNative.csdev_change_password_tcp(dev, string.Empty, "secret"));
        try
        {
            Assert.True(DeviceInfo.FromNative(FindTcp()).HasPassword);
            // With a password set, an empty password gives a zero pointer and a nonzero res, so
            // there is nothing to free.
            Assert.Equal(0, CsDevNative.csdev_read_device_config_json_tcp(dev, string.Empty, out int res));
            Assert.NotEqual(0, res);
            Assert.NotEqual(0, CsDevNative.csdev_reboot_tcp(dev, string.Empty));
            // The password cannot be changed when the old password given is wrong.
            Assert.NotEqual(0, CsDevNative.csdev_change_password_tcp(dev, string.Empty, "other"));

            Assert.Equal("Demo controller", Map(ReadAll(dev, "secret")).DeviceName);
            Assert.Equal(0, CsDevNative.csdev_reboot_tcp(dev, "secret"));
        }
        finally
        {
            // The empty password is restored and asserted, so a failed restore is reported.
            Assert.Equal(0, CsDevNative.csdev_change_password_tcp(dev, "secret", string.Empty));
        }
    }

    [Fact]
    public void RtuDeviceIsFoundWithItsSerialSettingsAndRead()
    {
        var dev = CsDevRtu.Create();
        // The arguments are the port, baud 9600, parity 2, data bits 7, stop bits 2 and slave id
        // 3, in the same order ReadDevice passes them. The next assertion expects each value back
        // in DeviceInfo.
        Assert.Equal(0, CsDevNative.csdev_find_dev_rtu("/dev/ttyS1", 9600, 2, 7, 2, 3, ref dev));
        var info = DeviceInfo.FromNative(dev);

        Assert.True(CsDevNative.csdev_rtu_is_online(dev));
        Assert.Equal(("Demo controller", ConnectionType.Rtu, "/dev/ttyS1", 9600, (byte)2, 7, 2, 3),
            (info.Name, info.ConnectionType, info.SerialPort, info.Baud, info.Parity, info.DataBit, info.StopBit, info.SlaveId));
        nint config = CsDevNative.csdev_read_device_config_json_rtu(dev, string.Empty, out int res);
        // Take also frees the configuration handle here.
        Assert.Equal("demo-0001", Map(Take(config, res)).DeviceId);
    }

    [Fact]
    public void ProgramFileIsConvertedAndAMissingOneRefused()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, """{ "Name": "From file", "Catalogues": [] }""");
        try
        {
            nint json = CsDevNative.csdev_convert_local_prg_file_to_json(path, out int res);
            Assert.Equal("From file", Map(Take(json, res)).DeviceName);
        }
        finally
        {
            File.Delete(path);
        }

        // The file was deleted above, so the same path now names a missing file: a zero pointer
        // and a nonzero status.
        Assert.Equal(0, CsDevNative.csdev_convert_local_prg_file_to_json(path, out int missing));
        Assert.NotEqual(0, missing);
    }

    [Fact]
    public void CallsReturnTheirResultsWhileTheLibraryLogs()
    {
        CsDevLogger.SetLogLevel(CsDevLogLevel.LogDebug);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.NotEmpty(ReadAll(FindTcp(), string.Empty));

        // From here on, each call reports "name: status" to Recorder. The first ReadAll ran before
        // the callback was set, so only the second call's five messages are expected. They end
        // with two frees: the parameter text first, then the configuration handle.
        CsDevNative.csdev_log_set_callback(Recorder);
        Assert.NotEmpty(ReadAll(FindTcp(), string.Empty));

        Assert.Equal(["csdev_find_dev_tcp: 0", "csdev_read_device_config_json_tcp: 0",
                "csdev_read_all_device_config_parameters_json_tcp: 0", "csdev_free_device_config_json: 0",
                "csdev_free_device_config_json: 0"], Reported);
    }
}
