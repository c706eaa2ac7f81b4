/*
 * Encrypts text with AES under a key built from the CryptorKey setting. The result is base64 of
 * the IV followed by the ciphertext, and Decrypt splits that block apart again. Both methods build
 * their cipher through CreateAes, so a value decrypts only with the same useHashing it was
 * encrypted with.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Dorlavik.Properties;

namespace Dorlavik.Antivirus
{
    /// <summary>
    /// Encrypts the activation values kept in the registry to base64 text and back, with the key
    /// of the settings. useHashing hashes the key first; unhashed, it must be 16, 24 or 32 bytes.
    /// </summary>
    public static class CryptorEngine
    {
        public static String Encrypt(String toEncrypt, Boolean useHashing)
        {
            using (Aes aes = CreateAes(useHashing))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                Byte[] data = Encoding.UTF8.GetBytes(toEncrypt);
                Byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                Byte[] result = new Byte[aes.IV.Length + cipher.Length];
                // The IV goes first so that Decrypt can read it back. Aes.Create makes a random
                // IV, so the same text encrypts to different output on each call.
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static String Decrypt(String cipherString, Boolean useHashing)
        {
            Byte[] data = Convert.FromBase64String(cipherString);
            using (Aes aes = CreateAes(useHashing))
            {
                // BlockSize is 128 bits, so the first 16 bytes are taken as the IV. Input shorter
                // than 16 bytes makes Array.Copy throw.
                Byte[] iv = new Byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        private static Aes CreateAes(Boolean useHashing)
        {
            Byte[] key = Encoding.UTF8.GetBytes(Settings.Default.CryptorKey);
            if (useHashing)
            {
                // SHA-256 yields 32 bytes, which is a valid AES-256 key whatever length the
                // setting has.
                using (SHA256 sha = SHA256.Create())
                    key = sha.ComputeHash(key);
            }
            Aes aes = Aes.Create();
            aes.Key = key;
            return aes;
        }
    }
}
