/*
 * Extension methods that turn a string into the Base64 form of its UTF-8 bytes and back; invalid
 * Base64 makes decoding throw FormatException.
 */
using System;
using System.Text;

namespace lifelineweb_addons_shared
{
    public static class StringExtensions
    {
        public static string Base64Encode(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Base64Decode(this string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
