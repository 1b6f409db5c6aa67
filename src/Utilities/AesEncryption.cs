using System;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
	public class AesEncryption
	{
		// Shared with the client programs, which read the server's answers with them.
		private static readonly byte[] Key = Convert.FromHexString("376cc276ea176cc2b572b369e2c1b0133e9be85be7c6132c7ac15ababd39d00e");
		private static readonly byte[] Iv = Convert.FromHexString("e16b7fb8ef8586897be26e33216f108f");

		// Returns the text AES-encrypted, in base64.
		public string EncryptString(string plainText)
		{
			using (var aes = CreateAes())
			{
				return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), Iv));
			}
		}

		public string DecryptString(string encryptedText)
		{
			using (var aes = CreateAes())
			{
				return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(encryptedText), Iv));
			}
		}

		private static Aes CreateAes()
		{
			var aes = Aes.Create();
			aes.Key = Key;
			return aes;
		}
	}
}
