/*
 * Copies fields from a dynamically typed parsed-JSON object onto parameter objects, and each
 * method returns the same instance so SetCommon can be chained with one type-specific setter.
 * Missing text falls back to empty strings, access rights to "NONE_ACCESS" and flags to false,
 * while absent ranged numbers stay null.
 */
using System.Globalization;
using System.Text.Json.Nodes;


namespace ConfigurationEditor.DeviceCommunication.Mapping
{
    internal static class MappingExtensions
    {
        public static T SetCommon<T>(this T param, dynamic? jsonParam) where T : Parameter
        {
            param.Name = jsonParam.Name ?? string.Empty;
            // The fallback string goes through the same DeviceConfigMapper parsing as a value read
            // from the JSON.
            param.AccessRights = DeviceConfigMapper.ParseAccessRights(jsonParam.AccessRights ?? "NONE_ACCESS");
            param.Suffix = jsonParam.Suffix ?? string.Empty;
            param.DesiredView = jsonParam.DesiredView ?? string.Empty;
            param.ModbusInfo = DeviceConfigMapper.MapModbusDesc(jsonParam.ModbusDesc);
            // OrderNumber has no fallback and takes whatever the JSON member holds.
            param.OrderNumber = jsonParam.OrderNumber;

            return param;
        }

        public static RangedParameter SetRangedValues(this RangedParameter param, dynamic? jsonParam)
        {
            // Invariant culture turns 2.5 into "2.5" rather than "2,5", and ?. passes absent
            // bounds to SetValues as null.
            param.SetValues(jsonParam.Value?.ToString(CultureInfo.InvariantCulture), jsonParam.DefaultValue?.ToString(CultureInfo.InvariantCulture),
                 jsonParam.MinValue?.ToString(CultureInfo.InvariantCulture), jsonParam.MaxValue?.ToString(CultureInfo.InvariantCulture));

            return param;
        }

        public static StringBasedParameter SetStringValues(this StringBasedParameter param, dynamic? jsonParam)
        {
            param.SetValues(jsonParam.Value ?? string.Empty, jsonParam.DefaultValue ?? string.Empty);

            return param;
        }

        public static BoolParameter SetBoolValues(this BoolParameter param, dynamic? jsonParam)
        {
            param.SetValues(jsonParam.Value ?? false, jsonParam.DefaultValue ?? false);

            return param;
        }
    }
}
