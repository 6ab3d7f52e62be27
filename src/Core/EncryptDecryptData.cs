using System;
using System.Text;

namespace Core
{
    /// <summary>
    /// Reversible encoding of the data carried in room type codes (Base64: never holds '|')
    /// </summary>
    public static class EncryptDecryptData
    {
        public static string Encode(string data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
        }

        public static string Decode(string data)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }
    }
}
