/*
 * Makes 16 bytes from the cryptographic random generator, and writes a key as lowercase hex at two
 * characters per byte, so a 16-byte key gives 32 characters.
 */
using System;
using System.Security.Cryptography;
using Google.Protobuf;

namespace org.ElvoMex.Tools
{
    public static class KeyGenUtils
    {
        public const int KeySize = 16;

        public static byte[] GenerateKey()
        {
            return RandomNumberGenerator.GetBytes(KeySize);
        }

        public static string ToKeyString(ByteString key)
        {
            return Convert.ToHexString(key.ToByteArray()).ToLowerInvariant();
        }
    }
}
