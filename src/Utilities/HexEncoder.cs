using System;

namespace Utilities
{
	public static class HexEncoder
	{
		// An upgrade package is the hex text of its bytes, AES-encrypted in base64.
		public static byte[] DecryptAndDecode(string encryptedPackage)
		{
			return Convert.FromHexString(new AesEncryption().DecryptString(encryptedPackage));
		}
	}
}
