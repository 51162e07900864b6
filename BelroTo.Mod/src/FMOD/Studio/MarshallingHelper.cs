/*
 * Converts a null-terminated UTF-8 string in native memory into a managed string. It measures the
 * byte length by scanning for the zero byte, then copies that many bytes and decodes them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FMOD.Studio
{
    internal class MarshallingHelper
    {
        public static int stringLengthUtf8(IntPtr nativeUtf8)
        {
            int length = 0;
            // Counts bytes, not characters: "é" adds 2. The pointer must be valid and
            // zero-terminated for the scan to stop.
            while (Marshal.ReadByte(nativeUtf8, length) != 0)
                length++;
            return length;
        }

        public static string stringFromNativeUtf8(IntPtr nativeUtf8)
        {
            int length = stringLengthUtf8(nativeUtf8);
            // An empty native string returns string.Empty without allocating a buffer.
            if (length == 0)
                return string.Empty;
            var buffer = new byte[length];
            Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer, 0, length);
        }
    }
}
