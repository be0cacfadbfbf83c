using System;

namespace Utilities
{
    /// <summary>
    /// Converts between bytes and their Base64 text.
    /// </summary>
    public static class Base64
    {
        public static string ByteToBase64(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Throws FormatException for text that is not Base64.
        /// </summary>
        public static byte[] Base64ToByte(string base64)
        {
            return Convert.FromBase64String(base64);
        }
    }
}
