/*
 * Encrypts strings to Base64 text with AES and decrypts them again, using the same key and IV in
 * both methods. The key is the SHA-256 hash of a fresh GUID, made once per process, so text
 * encrypted in one run cannot be decrypted in another.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace empower2mcds
{
	internal class Utils_Crypt
	{
		static readonly byte[] tarabelo = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));

		internal static string EncryptString(string text)
		{
			byte[] encrypted;

			using (Aes aes = Aes.Create())
			{
				aes.Key = tarabelo;
				aes.IV = new byte[16];

				ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
					{
						using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
						{
							streamWriter.Write(text);
						}

						// The buffer is read only after the writer's using block has disposed the
						// CryptoStream, which writes the final padded block; reading it earlier
						// would leave that block out.
						encrypted = memoryStream.ToArray();
					}
				}
			}

			return Convert.ToBase64String(encrypted);
		}

		internal static string DecryptString(string cipherText)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = tarabelo;
				aes.IV = new byte[16];

				ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
				using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
					{
						using (StreamReader streamReader = new StreamReader(cryptoStream))
						{
							return streamReader.ReadToEnd();
						}
					}
				}
			}
		}
	}
}
