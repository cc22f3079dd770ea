using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ionic.Zip
{
    /// <summary>
    /// The WinZip AES format of an entry's data (AE-2): salt, 2-byte password verifier, the data
    /// encrypted with AES-CTR (little-endian counter from 1), then 10 bytes of HMAC-SHA1 over the
    /// encrypted data. Keys come from PBKDF2-HMAC-SHA1 over the password, 1000 iterations.
    /// </summary>
    internal static class WinZipAes
    {
        /// <summary>
        /// The extra field 0x9901 of an AES-256 entry: vendor version 2, "AE", strength 3, deflated.
        /// </summary>
        internal static readonly byte[] ExtraField = { 0x01, 0x99, 7, 0, 2, 0, (byte)'A', (byte)'E', 3, 8, 0 };

        internal static byte[] Encrypt(byte[] data, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] keys = Keys(password, salt, 32);
            byte[] encrypted = Ctr(keys.AsSpan(0, 32), data);
            var result = new MemoryStream();
            result.Write(salt);
            result.Write(keys, 64, 2);
            result.Write(encrypted);
            result.Write(HMACSHA1.HashData(keys.AsSpan(32, 32), encrypted), 0, 10);
            return result.ToArray();
        }

        /// <summary>
        /// Decrypts data of the given strength (1 to 3: AES-128 to AES-256); a wrong password or
        /// HMAC throws.
        /// </summary>
        internal static byte[] Decrypt(byte[] data, string password, int strength)
        {
            int saltLength = 4 + 4 * strength, keyLength = 8 + 8 * strength;
            byte[] keys = Keys(password ?? string.Empty, data.AsSpan(0, saltLength).ToArray(), keyLength);
            if (!data.AsSpan(saltLength, 2).SequenceEqual(keys.AsSpan(2 * keyLength, 2)))
            {
                throw new CryptographicException("Wrong password");
            }
            var encrypted = data.AsSpan(saltLength + 2, data.Length - saltLength - 12);
            if (!HMACSHA1.HashData(keys.AsSpan(keyLength, keyLength), encrypted).AsSpan(0, 10).SequenceEqual(data.AsSpan(data.Length - 10)))
            {
                throw new CryptographicException("HMAC mismatch: the data is damaged");
            }
            return Ctr(keys.AsSpan(0, keyLength), encrypted);
        }

        /// <summary>
        /// The AES key, the HMAC key, then the 2-byte verifier.
        /// </summary>
        private static byte[] Keys(string password, byte[] salt, int keyLength)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 1000, HashAlgorithmName.SHA1, 2 * keyLength + 2);
        }

        private static byte[] Ctr(ReadOnlySpan<byte> key, ReadOnlySpan<byte> data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key.ToArray();
                byte[] counters = new byte[(data.Length + 15) / 16 * 16];
                for (int i = 0; i < counters.Length / 16; i++)
                {
                    BinaryPrimitives.WriteUInt64LittleEndian(counters.AsSpan(i * 16), (ulong)i + 1);
                }
                byte[] keyStream = aes.EncryptEcb(counters, PaddingMode.None);
                byte[] result = data.ToArray();
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] ^= keyStream[i];
                }
                return result;
            }
        }
    }
}
