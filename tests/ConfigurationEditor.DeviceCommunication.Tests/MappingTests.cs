/*
 * Checks DeviceConfigMapper in both directions against device.json. MapToDomain turns the JSON
 * model into typed parameters in nested catalogues, while MapToJson and MapSingleParameterToJson
 * turn them back. DeviceParameters.CollectParameters flattens the tree into path-named copies. The
 * round trip runs under the invariant culture and under ru-RU, whose decimal separator is a comma,
 * so a value read or written through the current culture would show up. UnknownParameter gives the
 * single-parameter mapper a type it does not handle.
 */
using System.Globalization;
using System.Text.Json;
using ConfigurationEditor.DeviceCommunication.JsonModels;
using ConfigurationEditor.DeviceCommunication.Mapping;

namespace ConfigurationEditor.DeviceCommunication.Tests;

public class MappingTests
{
    /// <summary>
    /// The stand-in device's configuration, copied beside the tests by the build.
    /// </summary>
    private static DeviceConfig DeviceFile() =>
        JsonSerializer.Deserialize<DeviceConfig>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")))!;

    private static Dictionary<string, Parameter> Flat(DeviceParameters device) =>
        device.CollectParameters().ToDictionary(p => p.Name);

    [Fact]
    public void LoadMapsEveryListTypeAndLeavesOutNoneAccess()
    {
        var device = DeviceConfigMapper.MapToDomain(DeviceFile());

        Assert.Equal(("Demo controller", "2.4.1", "SN-000123", "demo-0001"),
            (device.DeviceName, device.FirmwareVersion, device.SerialNumber, device.DeviceId));
        Assert.Equal("Boiler control (Group: Heating, Number: 17, Version: 1.2)", device.Algorithm.ToString());
        var settings = Assert.Single(device.Catalogues);
        var network = Assert.Single(settings.Children);
        // Taken straight from the catalogues, these names are bare, without the path
        // CollectParameters adds.
        var all = settings.Parameters.Concat(network.Parameters).ToDictionary(p => p.Name);
        // A parameter named "Calibration" is left out by the mapper, while "Calibration table" is
        // kept.
        Assert.DoesNotContain("Calibration", all.Keys);

        // Values are compared as strings except Dhcp's bools. Min and Max are null for types that
        // are not RangedParameter. Order 5 belongs to Mode, which is checked on its own below.
        var expected = new (Type Type, string Name, object? Value, object? Default, string? Min, string? Max, string Suffix, string Address, int? Order)[]
        {
            (typeof(FloatParameter), "Setpoint", "21.5", "20", "5", "30", "°C", "40001", 1),
            (typeof(FloatFixPointParameter), "Hysteresis", "0.5", "1", "0.1", "5", "K", "40003", 2),
            (typeof(UnsignedParameter), "Interval", "60", "30", "1", "3600", "s", "40004", 3),
            (typeof(SignedParameter), "Offset", "-3", "0", "-10", "10", "K", "40005", 4),
            (typeof(DateTimeParameter), "Clock", "2026-01-02T03:04:05", "2026-01-01T00:00:00", "2000-01-01T00:00:00", "2099-12-31T23:59:59", "", "40007", 6),
            (typeof(DateParameter), "Installed", "2026-01-02", "2026-01-01", "2000-01-01", "2099-12-31", "", "40011", 7),
            (typeof(TimeParameter), "Night start", "22:00:00", "23:00:00", "00:00:00", "23:59:59", "", "40013", 8),
            (typeof(StringParameter), "Location", "Boiler room", "", null, null, "", "40015", 9),
            (typeof(StreamParameter), "Calibration table", "AQIDBA==", "", null, null, "", "40017", 10),
            (typeof(IpAddressParameter), "Address", "192.0.2.10", "192.0.2.1", "0.0.0.0", "255.255.255.255", "", "40020", 11),
            (typeof(BoolParameter), "Dhcp", true, false, null, null, "", "40022", 12),
        };
        foreach (var e in expected)
        {
            var p = all[e.Name];
            var ranged = p as RangedParameter;
            // Comparing whole tuples means a failure shows the full row for the parameter.
            Assert.Equal(e, (p.GetType(), p.Name, p.DeviceValue, p.DefaultValue, ranged?.MinValue, ranged?.MaxValue,
                p.Suffix, p.ModbusInfo.Address, p.OrderNumber));
        }
        // 65001 is the Windows code page number for UTF-8.
        Assert.Equal(65001, ((StringParameter)all["Location"]).EncodingCode);
        Assert.Equal((AccessRights.ReadWrite, AccessRights.ReadOnly, AccessRights.ReadOnly),
            (all["Setpoint"].AccessRights, all["Clock"].AccessRights, all["Calibration table"].AccessRights));

        var mode = Assert.IsType<EnumParameter>(all["Mode"]);
        Assert.Equal(["Off", "Heat", "Auto"], mode.Options.Select(o => o.Label));
        // An enum's DeviceValue is the selected EnumOption itself. Auto carries the value 2.
        Assert.Equal(("Off", "Auto", 2), (mode.DefaultOption!.Label, mode.SelectedOption!.Label, ((EnumOption)mode.DeviceValue!).Value));
        Assert.Equal(("40006", 5), (mode.ModbusInfo.Address, mode.OrderNumber));

        // A null configuration is refused with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => DeviceConfigMapper.MapToDomain(null!));
    }

    [Fact]
    public void CollectParametersNamesByPathKeepsThreeSegmentsAndHandsOutCopies()
    {
        var deep = new FloatParameter { Name = "P" };
        deep.SetValues("1", "0", "0", "9");
        var device = new DeviceParameters
        {
            Catalogues =
            {
                new ParameterCatalogue
                {
                    Name = "A",
                    Children =
                    {
                        new ParameterCatalogue
                        {
                            Name = "B",
                            Parameters = { new BoolParameter { Name = "Q" } },
                            Children = { new ParameterCatalogue { Name = "C", Parameters = { deep } } }
                        }
                    }
                }
            }
        };

        var flat = device.CollectParameters();

        // Each name is the parameter name followed by at most two enclosing catalogue names,
        // innermost first. P in C in B in A becomes "P.C.B", dropping A, and Q in B in A becomes
        // "Q.B.A".
        Assert.Equal(["P.C.B", "Q.B.A"], flat.Select(p => p.Name));
        flat[0].PreparedValue = "2";
        flat[0].ModbusInfo.Address = "40001";
        Assert.True(flat[0].IsModified);
        // The collected items are copies, including their ModbusInfo, so editing them leaves the
        // tree's parameter untouched.
        Assert.Equal(("P", null, string.Empty), (deep.Name, deep.PreparedValue, deep.ModbusInfo.Address));
        flat[0].PreparedValue = "1";
        // IsModified follows whether PreparedValue differs from DeviceValue "1"; setting "1" back
        // clears it.
        Assert.False(flat[0].IsModified);
    }

    [Theory]
    [InlineData("")]
    [InlineData("ru-RU")]
    public void MapToJsonGivesBackTheLoadedValues(string culture)
    {
        var before = CultureInfo.CurrentCulture;
        // An empty name selects the invariant culture.
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try
        {
            var loaded = DeviceConfigMapper.MapToDomain(DeviceFile());

            var json = DeviceConfigMapper.MapToJson(loaded);
            // 21.5 arrives as a number, not as text formatted with the current culture.
            Assert.Equal(21.5, json.Catalogues![0].Floats![0].Value);
            string saved = JsonSerializer.Serialize(json);
            var reloaded = DeviceConfigMapper.MapToDomain(JsonSerializer.Deserialize<DeviceConfig>(saved)!);

            // The (Name, DeviceValue) sequences must match item by item and in the same order.
            Assert.Equal(loaded.CollectParameters().Select(p => (p.Name, p.DeviceValue)),
                reloaded.CollectParameters().Select(p => (p.Name, p.DeviceValue)));
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
    }

    [Fact]
    public void MapSingleParameterToJsonPutsTheEditedParameterAloneInItsList()
    {
        var flat = Flat(DeviceConfigMapper.MapToDomain(DeviceFile()));
        var setpoint = flat["Setpoint.Settings"];
        setpoint.PreparedValue = "22.5";

        var catalogue = DeviceConfigMapper.MapSingleParameterToJson(setpoint);

        var written = Assert.Single(catalogue.Floats!);
        // The written entry keeps the path-qualified name and takes the new value, with min and
        // max carried over from the loaded parameter.
        Assert.Equal(("Setpoint.Settings", 22.5, 5.0, 30.0), (written.Name, written.Value, written.MinValue, written.MaxValue));
        // The catalogue name and every other list stay null, so only this one parameter is sent.
        Assert.Equal((null, null, null), (catalogue.Name, catalogue.Bools, catalogue.Enums));

        var mode = (EnumParameter)flat["Mode.Settings"];
        mode.PreparedValue = mode.Options[1];
        // For an enum, the chosen option goes out as the Selected entry of the parameter's data.
        Assert.Equal("Heat", Assert.Single(DeviceConfigMapper.MapSingleParameterToJson(mode).Enums!).Data!.Selected!.Label);

        // A Parameter subclass the mapper does not know is refused with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => DeviceConfigMapper.MapSingleParameterToJson(new UnknownParameter()));
    }

    /// <summary>
    /// A bare Parameter subclass with no type-specific data, used only to reach the mapper's
    /// refusal.
    /// </summary>
    private sealed class UnknownParameter : Parameter
    {
        public override object? DeviceValue { get; set; }
        public override object? PreparedValue { get; set; }
        public override object? DefaultValue { get; set; }
        public override Parameter CreateCopy() => new UnknownParameter();
    }
}
