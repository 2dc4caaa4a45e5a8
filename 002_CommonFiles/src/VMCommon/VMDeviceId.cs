using System;
using System.Security.Cryptography;
using System.Text;

namespace VMCommon
{
    /// <summary>
    /// This machine's device info, "deviceId$validationKey$softProductKey", encrypted with "$".
    /// Each part is derived from the machine and the user, so it is the same on every call.
    /// </summary>
    public static class VMDeviceId
    {
        public static string getDeviceId()
        {
            string deviceId = Digest(Environment.MachineName + "|" + Environment.UserName + "|" + Environment.ProcessorCount);
            string validationKey = Digest("validation|" + deviceId);
            string softProductKey = Digest("product|" + deviceId);
            return VMStringCipher.Encrypt(deviceId + "$" + validationKey + "$" + softProductKey, "$");
        }

        private static string Digest(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text)), 0, 10).Replace("-", "");
            }
        }
    }
}
