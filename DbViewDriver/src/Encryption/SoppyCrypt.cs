/*
 * Makes a 32-byte AES key from the key text with PBKDF2 over a fixed salt, then encrypts each text
 * under a fresh random IV. The IV is written in front of the ciphertext and the whole is
 * Base64-encoded, and Decrypt splits the IV off the front again. A result decrypts only with an
 * instance built from the same key text and round count.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
    /// <summary>
    /// Reversible encryption of connection passwords. The key text and the round count make an
    /// AES key; each result carries its own random IV and is Base64 text, so it is safe in an XML
    /// attribute.
    /// </summary>
    public class SoppyCrypt
    {
        private static readonly byte[] SALT = Encoding.UTF8.GetBytes("DbView.SoppyCrypt");
        private byte[] key;

        public SoppyCrypt(string keyText, int rounds)
        {
            // The iteration count is rounds times 100, so 10 rounds give 1000 iterations. Another
            // rounds value gives another key, and earlier results stop decrypting.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(keyText, SALT, rounds * 100))
            {
                key = derive.GetBytes(32);
            }
        }

        public string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                using (MemoryStream ms = new MemoryStream())
                {
                    // The IV goes first, unencrypted, so Decrypt can read it back from the first
                    // block.
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream is closed before ms.ToArray so that its final padded block
                    // is in the stream.
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public string Decrypt(string encryptedText)
        {
            byte[] data = Convert.FromBase64String(encryptedText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                // BlockSize is in bits: 128 for AES, so the IV is the first 16 bytes.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // Input shorter than the IV makes Array.Copy throw, and a wrong key shows here
                    // as a padding error.
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
