/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a key and IV taken from the ASCII
 * bytes of the constructor strings. Encrypto turns UTF-8 text into Base64 ciphertext and Decrypto
 * reverses it, so both sides need the same key and IV strings.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace quameVik.Android
{
	public class AESHelper
	{
		SymmetricAlgorithm mobjCryptoService;
		string Key = string.Empty;
		string ivStr = string.Empty;

		/// <summary>
		/// Constructer
		/// </summary>
		public AESHelper(string strKey,string strIv)
		{
			mobjCryptoService = new RijndaelManaged();
			Key = strKey;
			ivStr = strIv;
		}
		/// <summary>
		/// Get an available key
		/// </summary>
		/// <returns>byte[]</returns>
		private byte[] GetLegalKey()
		{
			string sTemp = Key;
			// ASCII encoding gives one byte per character, so the key string must be 16, 24 or 32
			// characters long or setting Key throws.
			return ASCIIEncoding.ASCII.GetBytes(sTemp);
		}

		/// <summary>
		/// Get an available IV
		/// </summary>
		private byte[] GetLegalIV()
		{
			string sTemp = ivStr;
			// The IV must match the 128-bit default block size, so this string needs 16
			// characters.
			return ASCIIEncoding.ASCII.GetBytes(sTemp);
		}

		/// <summary>
		/// encrypto
		/// </summary>
		public string Encrypto(string Source)
		{
			byte[] bytIn = UTF8Encoding.UTF8.GetBytes(Source);
			MemoryStream ms = new MemoryStream();
			mobjCryptoService.Key = GetLegalKey();
			mobjCryptoService.IV = GetLegalIV();
			mobjCryptoService.Mode = CipherMode.CBC;
			ICryptoTransform encrypto = mobjCryptoService.CreateEncryptor();
			CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Write);
			cs.Write(bytIn, 0, bytIn.Length);
			// Flushes the padded last block; with the default PKCS7 padding, 3 bytes of input
			// yield one 16-byte block, or 24 Base64 characters.
			cs.FlushFinalBlock();
			ms.Close();
			byte[] bytOut = ms.ToArray();
			return Convert.ToBase64String(bytOut);
		}

		/// <summary>
		/// decrypto
		/// </summary>
		public string Decrypto(string Source)
		{
			byte[] bytIn = Convert.FromBase64String(Source);
			MemoryStream ms = new MemoryStream(bytIn, 0, bytIn.Length);
			mobjCryptoService.Key = GetLegalKey();
			mobjCryptoService.IV = GetLegalIV();
			mobjCryptoService.Mode = CipherMode.CBC;
			ICryptoTransform encrypto = mobjCryptoService.CreateDecryptor();
			CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Read);
			StreamReader sr = new StreamReader(cs);
			return sr.ReadToEnd();
		}
	}
}
