/*
 * Encrypts strings with AES into Base64 text and decrypts them back. The key is the SHA-256 hash
 * of a GUID created once per process, so text can be decrypted only by the same process run. The
 * hash is 32 bytes, which selects AES-256, and both methods set the same IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace chromeleon2mcds
{
	internal class Utils_Crypt
	{
		private static readonly byte[] tarabelo = System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
							
		internal static string EncryptString(string text)
		{
			byte[] cipherBytes;

			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = tarabelo;
				aesAlg.IV = new byte[16];

				ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

				using (MemoryStream msEncrypt = new MemoryStream())
				{
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
					using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
					{
						swEncrypt.Write(text);
					}
					
					cipherBytes = msEncrypt.ToArray();
				}
			}

			return Convert.ToBase64String(cipherBytes);
		}

		/// <summary>
		/// Input that is not valid Base64 throws FormatException before any decryption takes place.
		/// </summary>
		internal static string DecryptString(string cipherText)
		{
			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = tarabelo;
				aesAlg.IV = new byte[16];

				ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

				using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
				using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
				using (StreamReader srDecrypt = new StreamReader(csDecrypt))
				{
					return srDecrypt.ReadToEnd();
				}
			}
		}
	}
}
