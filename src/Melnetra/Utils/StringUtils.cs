using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Melnetra.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Converts the input into byte array using UTF8 text encoding format
        /// </summary>
        /// <param name="input"></param>
        /// <returns>Well-formed byte array version of the input string.</returns>
		public static byte[] StringToBytes(string input)
		{
            return Encoding.UTF8.GetBytes(input);
		}

        /// <summary>
        /// Converts the input byte array string using UTF8 format
        /// </summary>
        /// <param name="input"></param>
        /// <returns>Well-formed string version of the input bytes</returns>
        public static string BytesToString(byte[] input)
        {
            return Encoding.UTF8.GetString(input);
        }

        /// <summary>
        /// Converts the input byte array to a hex string, no dashes, all uppercase.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string BytesToHexString(byte[] input)
        {
            // BitConverter writes "0A-FF". Removing the dashes gives "0AFF".
            return BitConverter.ToString(input).Replace("-", string.Empty);
        }

        /// <summary>
        /// Converts binary data to a string, replacing the +/ with -_ to avoid characters
        /// that may be invalid in a URL
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToBase64Url(byte[] input)
        {
            // Trailing '=' padding is kept.
            return Convert.ToBase64String(input).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Converts URL safe base64 data to byte array
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] FromBase64Url(string input)
        {
            // Expects the padding that ToBase64Url keeps. Input without it makes Convert throw
            // FormatException.
            return Convert.FromBase64String(input.Replace('-', '+').Replace('_', '/'));
        }

        /// <summary>
        /// Converts URL safe base64 data to byte array
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] FromBase64Url(byte[] input)
        {
            return FromBase64Url(StringUtils.BytesToString(input));
        }

        /// <summary>
        /// strips all characters other than digits, '/', '.' and '-' and then 
        /// attempts to convert the result to a float
        /// </summary>
        /// <param name="input"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryExtractFloat(string input, out float result)
        {
            // "$12.50" becomes "12.50" and parses to 12.5. A kept '/' or an inner '-', as in
            // "1/2", makes parsing fail. Parsing follows the current culture.
            return float.TryParse(Regex.Replace(input, @"[^0-9/.-]", string.Empty), out result);
        }
    }
}
