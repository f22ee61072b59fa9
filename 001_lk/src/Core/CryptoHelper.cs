using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace lk.Core
{
    /// <summary>
    /// The hashing and AES scheme the app shares with the server: keys are derived from a pass
    /// phrase and the salt with PBKDF2, payloads are AES-CBC and travel as Base64.
    /// </summary>
    public static class CryptoHelper
    {
        /// <summary>The salt (and IV source) both sides use, as Base64.</summary>
        public static string sao = "bGstbW9iaWxlLXNhbHQtMDE=";

        /// <summary>SHA-256 of the text as Base64 (it may hold '+', which callers replace).</summary>
        public static string GetHash(string text)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
        }

        public static byte[] EncryptAes(string plainText, string key, byte[] salt)
        {
            using (var aes = CreateAes(key, salt))
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    cs.Write(bytes, 0, bytes.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>Decrypts; a wrong key throws CryptographicException.</summary>
        public static string DecryptAes(byte[] cipherText, string key, byte[] salt)
        {
            using (var aes = CreateAes(key, salt))
            using (var ms = new MemoryStream(cipherText))
            using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(cs, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>MD5 of the data as 32 uppercase hex characters.</summary>
        public static string ComputeMD5Checksum(byte[] fileData)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(fileData)).Replace("-", string.Empty);
        }

        private static Aes CreateAes(string key, byte[] salt)
        {
            var derive = new Rfc2898DeriveBytes(key, salt, 1000);
            var aes = Aes.Create();
            aes.Key = derive.GetBytes(32);
            aes.IV = derive.GetBytes(16);
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
