/*
 * Turns a string into Base64 of its bytes in a caller-chosen encoding.
 */
using System;
using System.Text;

namespace AnswerCardScannerPro.Utils
{
    public class AcsEncoder
    {
        public static string EncodeBase64(Encoding encode, string source)
        {
            // Null or empty input returns null.
            if(String.IsNullOrEmpty(source))
            {
                return null;
            }
            byte[] bytes = encode.GetBytes(source);
            try
            {
                return Convert.ToBase64String(bytes);
            }
            catch
            {
                // If conversion throws, the source text comes back unencoded.
                return source;
            }
        }
    }
}
