/*
 * Converts between strings and fixed-size byte fields that end in a zero byte, using UTF-8 or
 * ASCII. The public methods only choose the encoding. Writing pads or truncates to the exact size,
 * and reading stops at the first zero byte.
 */
using System.Text;

namespace ConfigurationEditor.DeviceCommunication.Converters
{
    internal static class FixedStringConverter
    {
        public static byte[] ToUtf8Bytes(string value, int size)
            => ToFixedBytes(value, size, Encoding.UTF8);

        public static byte[] ToAsciiBytes(string value, int size)
            => ToFixedBytes(value, size, Encoding.ASCII);

        public static string FromUtf8Bytes(byte[] buffer)
            => FromFixedBytes(buffer, Encoding.UTF8);

        public static string FromAsciiBytes(byte[] buffer)
            => FromFixedBytes(buffer, Encoding.ASCII);

        private static byte[] ToFixedBytes(string value, int size, Encoding encoding)
        {
            var bytes = new byte[size];
            if (string.IsNullOrEmpty(value))
                return bytes;

            var source = encoding.GetBytes(value);
            // At most size - 1 bytes are copied, so the last byte stays zero. For example, "ABC"
            // with size 3 gives 'A', 'B', 0, and size 0 gives an empty array.
            var copyLength = Math.Min(source.Length, Math.Max(0, size - 1));
            Array.Copy(source, 0, bytes, 0, copyLength);

            return bytes;
        }

        private static string FromFixedBytes(byte[] buffer, Encoding encoding)
        {
            if (buffer == null || buffer.Length == 0)
                return string.Empty;

            var terminatorIndex = Array.IndexOf(buffer, (byte)0);
            // With no zero byte, the string fills the whole buffer.
            if (terminatorIndex < 0)
                terminatorIndex = buffer.Length;

            return terminatorIndex == 0
                ? string.Empty
                : encoding.GetString(buffer, 0, terminatorIndex);
        }
    }
}
