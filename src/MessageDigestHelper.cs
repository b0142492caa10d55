/*
 * Hashes the UTF-8 bytes of a string: MD5 comes back as lowercase hex and SHA-1 as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using DorneNor.Shared;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace DorneNor.Shared
{
    public abstract class MessageDigestHelper
    {
        public static string createMD5StringFromMessage( String message)
        {
            try
            {
                var hashAlgorithm = HashAlgorithm.Create("MD5");
                // A null message makes GetBytes throw ArgumentNullException.
                byte[] hashValue = hashAlgorithm.ComputeHash(UTF8Encoding.UTF8.GetBytes(message));
                // BitConverter gives dash-separated uppercase pairs. Removing the dashes and
                // lowering the case yields 32 hex characters for the 16-byte digest.
                return BitConverter.ToString(hashValue).Replace("-", "").ToLowerInvariant();
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static string createSha1ByteArrayFromMessage(String message)
        {
            SHA1 hashAlgorithm = SHA1.Create();
            byte[] hashData = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(message));
            // The 20-byte SHA-1 digest becomes a 28-character Base64 string.
            return Base64Encode(hashData);
        }
        public static String Base64Encode(byte[] hashData)
        {
            return Convert.ToBase64String(hashData);
        }

    }
}
