using System;
using System.Text;

namespace VocomDevices.LocateDllApi.Structures
{
    /// <summary>
    /// Turns the fixed-length, zero-terminated buffers of the native records into strings.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// ANSI text up to the first zero; a buffer without a zero is read to its end.
        /// </summary>
        public static string getString(char[] buffer)
        {
            if (buffer == null) return string.Empty;
            int length = Array.IndexOf(buffer, '\0');
            return new string(buffer, 0, length < 0 ? buffer.Length : length);
        }

        /// <summary>
        /// UTF-8 text up to the first zero byte (names and tester ids may hold non-ASCII letters).
        /// </summary>
        public static string getString(byte[] buffer)
        {
            if (buffer == null) return string.Empty;
            int length = Array.IndexOf(buffer, (byte)0);
            return Encoding.UTF8.GetString(buffer, 0, length < 0 ? buffer.Length : length);
        }

        /// <summary>
        /// The serial number is ASCII digits, zero-terminated or filling all 9 bytes; blanks around
        /// it are dropped, so it can serve as the device list key.
        /// </summary>
        public static string getSerialString(byte[] buffer)
        {
            if (buffer == null) return string.Empty;
            int length = Array.IndexOf(buffer, (byte)0);
            return Encoding.ASCII.GetString(buffer, 0, length < 0 ? buffer.Length : length).Trim();
        }
    }
}
