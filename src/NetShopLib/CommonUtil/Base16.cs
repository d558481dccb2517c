using System;
using System.Text;

namespace CommonUtil
{
    /// <summary>
    /// Hexadecimal text of bytes, as the saved logins keep their passwords.
    /// </summary>
    public static class Base16
    {
        public static string Byte2Hex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public static byte[] Hex2Byte(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
