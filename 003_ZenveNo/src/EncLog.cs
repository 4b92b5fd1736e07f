using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenveNo
{
    /// <summary>
    /// The encryption of the start-up handshake with the vendor: AES-256-CBC, key and IV derived
    /// from the password with the key as salt (PBKDF2-SHA256), Base64 text.
    /// </summary>
    public static class EncLog
    {
        static Aes Create(string password, string key)
        {
            byte[] derived = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(key), 1000, HashAlgorithmName.SHA256, 48);
            var aes = Aes.Create();
            aes.Key = derived[..32];
            aes.IV = derived[32..];
            return aes;
        }

        public static string EncryptString(string plain, string password, string key)
        {
            using var aes = Create(password, key);
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV));
        }

        public static string DecryptString(string cipher, string password, string key)
        {
            using var aes = Create(password, key);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipher), aes.IV));
        }

        /// <summary>The text between left and the next right; empty when either is missing.</summary>
        public static string Pars(string left, string text, string right)
        {
            return xNet.Html.Substring(text, left, right);
        }
    }
}
