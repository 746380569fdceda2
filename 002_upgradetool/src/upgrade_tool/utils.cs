/*
 * Converts hex text into bytes, two characters per byte.
 */
using System;

namespace upgrade_tool
{
    class utils
    {
        /// <summary>
        /// len is clamped to the string length and an odd last character is ignored: "1A2B3" with
        /// len 5 gives {0x1A, 0x2B}. Fewer than two characters gives null.
        /// </summary>
        public static byte[] hex_str_to_byte(String str, int len) {
            if (str.Length < len)
                len = str.Length;
            int data_len = len / 2;
            if (data_len <= 0)
                return null;
            byte[] by_data = new byte[data_len];
            for (int i = 0; i < data_len; i++)
                by_data[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            return by_data;
        }

    }
}
