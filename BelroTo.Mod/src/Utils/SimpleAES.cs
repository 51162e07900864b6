using System;
using System.Security.Cryptography;
using System.Text;

namespace BelroTo.Mod.Utils
{
    /// <summary>
    /// AES encryption of short strings to Base64 text. The key the backend shares with the game servers
    /// is not part of these sources, so each run uses a key of its own: what this encrypts is not
    /// accepted by the real backend.
    /// </summary>
    class SimpleAES
    {
        private static readonly byte[] Key = NewRandomBytes(32);

        private static byte[] NewRandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return bytes;
        }

        public string EncryptToString(string text)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, aes.IV))
            {
                var plain = Encoding.UTF8.GetBytes(text);
                var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                var result = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }
    }
}
