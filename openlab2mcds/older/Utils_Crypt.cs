using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;



namespace openlab2mcds 
{
	/// <summary>
	/// Keeps secrets encrypted in memory during one process run.
	/// </summary>
	internal class Utils_Crypt 
	{

		/// <summary>
		/// The key is derived from a new GUID at type load, so ciphertext can be decrypted only by
		/// the same process instance; strings saved and read in a later run cannot be decrypted.
		/// </summary>
		private static readonly byte[] tarabelo = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));

		internal static string EncryptString(string text) 
		{
			byte[] output;

			// Create an Aes object
			// with the specified key and IV.
			using (Aes aesAlg = Aes.Create()) 
			{
				aesAlg.Key = tarabelo;
				// Encrypt and decrypt must use the same IV and key, or decryption fails with a
				// padding error.
				aesAlg.IV = new byte[16];

				// Create an encryptor to perform the stream transform.
				ICryptoTransform encryptor = 
					aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

				// Create the streams used for encryption.
				using (MemoryStream msEncrypt = new MemoryStream()) 
				{
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) 
					{
						using (StreamWriter swEncrypt = new StreamWriter(csEncrypt)) 
						{
							//Write all data to the stream.
							swEncrypt.Write(text);
						}

						// Return the encrypted bytes from the memory stream.
						output = msEncrypt.ToArray();
					}
				}
			}

			// The result is Base64 so it can travel in string options.
			return Convert.ToBase64String(output);
		}



		/// <summary>
		/// Input must come from EncryptString in this process; bad Base64 throws FormatException
		/// and a foreign key throws CryptographicException.
		/// </summary>
		internal static string DecryptString(string cipherText) 
		{
			// Create an Aes object
			// with the specified key and IV.
			using (Aes aesAlg = Aes.Create()) 
			{
				aesAlg.Key = tarabelo;
				aesAlg.IV = new byte[16];

				// Create a decryptor to perform the stream transform.
				ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText))) 
				{
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) 
					{
						using (StreamReader srDecrypt = new StreamReader(csDecrypt)) 
						{
							// Read the decrypted bytes from the decrypting stream
							// and place them in a string.
							return srDecrypt.ReadToEnd();
						}
					}
				}
			}
		}
	}
}
