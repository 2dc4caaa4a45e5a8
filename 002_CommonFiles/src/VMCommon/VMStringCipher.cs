using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VMCommon
{
    /// <summary>
    /// AES encryption of licence and trial data under a key derived from the pass phrase. The
    /// output is Base64, so it never holds the '$' or '#' that callers split on. The IV is derived
    /// from the key and the text, so one text gives one cipher text on every call.
    /// </summary>
    public static class VMStringCipher
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("VMCommon.VMStringCipher");

        public static string Encrypt(string text, string passPhrase)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            using (Aes aes = CreateAes(passPhrase))
            {
                using (HMACSHA256 hmac = new HMACSHA256(aes.Key))
                {
                    aes.IV = hmac.ComputeHash(plain).Take(16).ToArray();
                }
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] output = new byte[16 + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, output, 0, 16);
                    Buffer.BlockCopy(cipher, 0, output, 16, cipher.Length);
                    return Convert.ToBase64String(output);
                }
            }
        }

        public static string Decrypt(string text, string passPhrase)
        {
            byte[] input = Convert.FromBase64String(text);
            using (Aes aes = CreateAes(passPhrase))
            {
                aes.IV = input.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 16, input.Length - 16));
                }
            }
        }

        private static Aes CreateAes(string passPhrase)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passPhrase, Salt, 1000))
            {
                aes.Key = key.GetBytes(32);
            }
            return aes;
        }
    }
}
