/*
 * Symmetric text encryption with AES-CBC and PKCS7 padding. Encrypt and Decrypt use the account
 * key and IV from SecurContext, while EncodeAES takes them from the caller. All of them go through
 * CreateAes, so text from Encrypt decrypts only with the same key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PelbeLixContext;

namespace Util
{
    public static class Encryption
    {
        /// <summary>
        /// Reversible text encryption (AES with the account key and IV), Base64 text.
        /// </summary>
        public static string Encrypt(string plain)
        {
            return EncodeAES(plain, SecurContext.GetAccAesKey(), SecurContext.GetAccAesIV());
        }

        public static string Decrypt(string cipher)
        {
            using (Aes aes = CreateAes(SecurContext.GetAccAesKey(), SecurContext.GetAccAesIV()))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                // Text that is not valid Base64 throws FormatException, and a wrong key or IV
                // usually ends in a CryptographicException on the padding.
                byte[] data = Convert.FromBase64String(cipher);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// AES-CBC (PKCS7) of the UTF-8 text, as Base64.
        /// </summary>
        public static string EncodeAES(string plain, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(plain);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes CreateAes(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // The UTF-8 bytes of the strings are the key and the IV, so the key must encode to 16,
            // 24 or 32 bytes and the IV to 16 bytes, or the setter throws.
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);
            return aes;
        }
    }
}
