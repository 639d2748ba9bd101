/*
 * Encrypts and decrypts strings with AES. Both directions get their cipher from Create, which
 * hashes the key and IV strings into fixed-size byte arrays, so decryption needs the same two
 * strings that were used to encrypt. The cipher text travels as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Mitosis
{
    // Encrypts the JSON DataManager keeps on the device (AppConfigModel.EncryptJsonOnDevice):
    // AES with the key and IV derived from the given strings; the cipher text is Base64.
    public static class Encryption
    {
        public static string EncryptString(string plainText, string key, string iv)
        {
            using (Aes aes = Create(key, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                // With the default PKCS7 padding, a 5-byte text fills one 16-byte block, which
                // becomes 24 Base64 characters.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string DecryptString(string cipherText, string key, string iv)
        {
            using (Aes aes = Create(key, iv))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes Create(string key, string iv)
        {
            Aes aes = Aes.Create();
            // SHA-256 always yields 32 bytes, so any key string, of any length, gives an AES-256
            // key.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            // MD5 yields 16 bytes, exactly the AES block size an IV needs.
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
            return aes;
        }
    }
}
