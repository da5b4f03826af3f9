/*
 * Declares the P/Invoke surface of the native csdev library: a log callback hookup, and matching
 * TCP and RTU (serial) sets of calls that locate a device, check it is online, read its
 * configuration as JSON, write parameters, change its password, reboot it and apply a whole
 * configuration. A device handle is first filled in by csdev_find_dev_tcp or csdev_find_dev_rtu
 * and is then passed by value to the other calls for that transport. Calls returning nint hand
 * back raw native pointers that the caller has to turn into strings itself.
 */
using System;
using System.Runtime.InteropServices;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop
{
    public static class CsDevNative
    {
        /// <summary>
        /// Every import resolves against this one library name, so renaming or relocating the DLL
        /// needs only this constant changed.
        /// </summary>
        private const string DllName = "csdev.dll";

        /// <summary>
        /// Cdecl matches the imports below; the message arrives as UTF-8 and is converted to a
        /// managed string for each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogCallback(
            int level,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string message
        );

        /// <summary>
        /// The runtime can collect a delegate passed here once no managed reference to it remains,
        /// so the caller must keep the LogCallback instance alive for as long as it stays
        /// registered.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void csdev_log_set_callback(LogCallback callback);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void csdev_log_set_log_level(int logLevel);

        /// <summary>
        /// The explicit LPUTF8Str on the string parameter overrides CharSet.Ansi, so the address is
        /// sent as UTF-8; the int result is a status code, and devTcp is written only through the
        /// ref.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_find_dev_tcp(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string ipAddress,
            int port,
            ref CsDevTcp devTcp
        );

        /// <summary>
        /// With no MarshalAs on the return, the bool result is marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool csdev_tcp_is_online(CsDevTcp devTcp);

        /// <summary>
        /// The result is an unmarshaled native pointer; the status comes back separately in res, so
        /// inspect res rather than relying on the pointer alone.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern nint csdev_read_device_config_json_tcp(
            CsDevTcp devTcp,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string password,
            out int res
        );

        /// <summary>
        /// Takes the JSON as a native pointer instead of a string, so a pointer returned by
        /// csdev_read_device_config_json_tcp can be passed back without a managed copy.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern nint csdev_read_all_device_config_parameters_json_tcp(
            CsDevTcp devTcp,
            nint deviceConfigJson,
            out int res
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_write_device_config_parameter_json_tcp(
            CsDevTcp devTcp,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string paramJson
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_change_password_tcp(
            CsDevTcp devTcp,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string currentPassword,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string newPassword
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_reboot_tcp(
            CsDevTcp devTcp,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string password
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_apply_device_config_from_json_string_tcp(
            CsDevTcp devTcp,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string deviceConfigJson
        );

        /// <summary>
        /// Parity travels as a single byte, while the data-bit, stop-bit and slave-id settings are
        /// plain ints; dev is filled in through the ref for use with the RTU calls below.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_find_dev_rtu(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string serialPort,
            int baud,
            byte parity,
            int dataBit,
            int stopBit,
            int slaveId,
            ref CsDevRtu dev
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool csdev_rtu_is_online(CsDevRtu devRtu);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern nint csdev_read_device_config_json_rtu(
            CsDevRtu dev,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string password,
            out int res
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern nint csdev_read_all_device_config_parameters_json_rtu(
            CsDevRtu dev,
            nint deviceConfigJson,
            out int res
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_write_device_config_parameter_json_rtu(
            CsDevRtu dev,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string deviceConfigJson
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_change_password_rtu(
            CsDevRtu dev,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string currentPassword,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string newPassword
        );

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int csdev_reboot_rtu(
            CsDevRtu dev,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string password
        );

        /// <summary>
        /// Unlike its TCP counterpart this import sets no CharSet, but the LPUTF8Str attribute
        /// fixes the string encoding anyway.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int csdev_apply_device_config_from_json_string_rtu(
            CsDevRtu devRtu,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string deviceConfigJson
        );

        /// <summary>
        /// Converts a local file on disk into configuration JSON without a device, returning a
        /// native pointer and a status in res.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern nint csdev_convert_local_prg_file_to_json(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string path,
            out int res
        );

        /// <summary>
        /// This is the only declared import that takes a configuration-JSON pointer back to native
        /// code.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void csdev_free_device_config_json(nint deviceConfigJsonPtr);
    }
}
