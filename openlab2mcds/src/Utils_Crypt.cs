/*
 * Encrypts strings with AES and returns Base64 text, and decrypts that text back. Both methods use
 * the same key field and the same fixed IV, so DecryptString reverses EncryptString.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace openlab2mcds
{
    internal class Utils_Crypt
    {
        /// <summary>
        /// Computed once per process as a SHA-256 digest of a newly generated GUID string. Its 32
        /// bytes form a 256-bit AES key, so text encrypted in one run cannot be decrypted in
        /// another.
        /// </summary>
        private static readonly byte[] tarabelo = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
        internal static string EncryptString(string text)
        {
            byte[] encrypted;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = tarabelo;
                aesAlg.IV = new byte[16];

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        // Disposing the writer and the crypto stream at the end of this block
                        // flushes the final padded block, which is why the memory stream is read
                        // only afterwards.
                        swEncrypt.Write(text);
                    }
                    encrypted = msEncrypt.ToArray();
                }
            }

            return Convert.ToBase64String(encrypted);

        }

        internal static string DecryptString(string cipherText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = tarabelo;
                aesAlg.IV = new byte[16];

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Input that is not valid Base64 throws FormatException; a wrong key or damaged
                // data usually makes the crypto stream throw on padding.
                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
        }
    }
}
