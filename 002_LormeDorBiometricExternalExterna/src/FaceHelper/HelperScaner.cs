/*
 * Turns text into base64 that DecryptString can read back with the same card number. Both methods
 * hash the card number through KeyOf. EncryptString writes a fresh random IV before the cipher
 * text, and DecryptString takes the first 16 bytes as that IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LormeDor.Biometric.External.FaceHelper
{
    /// <summary>
    /// Encrypts the face image (base64 text) with the employee's card number as the key, the form the ACS server keeps it in:
    /// AES-256-CBC, key = SHA-256 of the card number, result = base64(16-byte IV + cipher text).
    /// </summary>
    public static class HelperScaner
    {
        public static string EncryptString(string text, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = KeyOf(key);
                // A new IV on each call makes two encryptions of the same text differ.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream is disposed before ToArray is called, so its final padded
                    // block gets written to the output.
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string DecryptString(string cipherText, string key)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = KeyOf(key);
                var iv = new byte[16];
                // Data shorter than 16 bytes makes this copy throw.
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var crypto = new CryptoStream(new MemoryStream(data, iv.Length, data.Length - iv.Length), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        private static byte[] KeyOf(string key)
        {
            // Hashing gives a 32-byte key for a card number of any length, and a null key hashes
            // like an empty one.
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
        }
    }
}
