/*
 * Encrypts ASCII text with Rijndael (256-bit block, CBC, PKCS7) under a fixed key and IV and
 * returns Base64; a 10-character text pads to 32 bytes, or 44 Base64 characters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class crypt {

	//same key and iv as the daily
	const string sKy = "KEY_PLACEHOLDER_0000000000000000";
	const string sIV = "IV_PLACEHOLDER_00000000000000000";

	public static string EncryptRJ256(string prm_text_to_encrypt) {
		var myRijndael = new RijndaelManaged
		{
			Padding = PaddingMode.PKCS7,
			Mode = CipherMode.CBC,
			KeySize = 256,
			BlockSize = 256
		};

		// Both strings must be 32 ASCII characters, since KeySize and BlockSize are 256 bits.
		var encryptor = myRijndael.CreateEncryptor(Encoding.ASCII.GetBytes(sKy), Encoding.ASCII.GetBytes(sIV));
		var msEncrypt = new MemoryStream();
		var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
		var toEncrypt = Encoding.ASCII.GetBytes(prm_text_to_encrypt);
		csEncrypt.Write(toEncrypt, 0, toEncrypt.Length);
		csEncrypt.FlushFinalBlock();

		return Convert.ToBase64String(msEncrypt.ToArray());
	}
}
