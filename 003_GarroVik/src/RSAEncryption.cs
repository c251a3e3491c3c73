using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarroVik
{
	/// <summary>
	/// RSA between this app and the phone's Java side. Our key pair is kept as .NET XML; the
	/// public key that is sent to the phone is in Java's form (Base64 of the X.509
	/// SubjectPublicKeyInfo), and ciphertext goes both ways as Base64 of PKCS#1 v1.5 blocks.
	/// </summary>
	public static class RSAEncryption
	{
		const int KeySize = 1024;

		// SEQUENCE { OID rsaEncryption, NULL }
		static readonly byte[] RsaAlgorithmId = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

		/// <summary>
		/// A new key pair, as the private key's XML.
		/// </summary>
		public static string GenerateRSAKeys()
		{
			using (var rsa = new RSACryptoServiceProvider(KeySize))
			{
				return rsa.ToXmlString(true);
			}
		}

		/// <summary>
		/// The public key of privateKeyXml in Java's form.
		/// </summary>
		public static string GetRSAPublicKey(string privateKeyXml)
		{
			using (var rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(privateKeyXml);
				RSAParameters p = rsa.ExportParameters(false);
				byte[] rsaPublicKey = derSequence(derInteger(p.Modulus), derInteger(p.Exponent));
				byte[] bitString = new byte[rsaPublicKey.Length + 1];
				Buffer.BlockCopy(rsaPublicKey, 0, bitString, 1, rsaPublicKey.Length);
				return Convert.ToBase64String(derSequence(RsaAlgorithmId, derElement(0x03, bitString)));
			}
		}

		/// <summary>
		/// Encrypts text (UTF-8) with a public key, in Java's form or as XML, for the Java side.
		/// </summary>
		public static string EncryptRSAToJava(string publicKeyXml, string text)
		{
			using (var rsa = new RSACryptoServiceProvider())
			{
				if (publicKeyXml.TrimStart().StartsWith("<", StringComparison.Ordinal))
				{
					rsa.FromXmlString(publicKeyXml);
				}
				else
				{
					rsa.ImportParameters(readJavaPublicKey(Convert.FromBase64String(publicKeyXml)));
				}
				return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false));
			}
		}

		/// <summary>
		/// Decrypts what the Java side encrypted with our public key.
		/// </summary>
		public static string DecryptRSAFromJava(string privateKeyXml, string base64Text)
		{
			using (var rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(privateKeyXml);
				return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(base64Text), false));
			}
		}

		static RSAParameters readJavaPublicKey(byte[] der)
		{
			using (var reader = new BinaryReader(new MemoryStream(der)))
			{
				readHeader(reader, 0x30);						// SubjectPublicKeyInfo
				int algorithmLength = readHeader(reader, 0x30);	// AlgorithmIdentifier
				reader.ReadBytes(algorithmLength);
				readHeader(reader, 0x03);						// BIT STRING
				reader.ReadByte();								// unused bits
				readHeader(reader, 0x30);						// RSAPublicKey
				byte[] modulus = reader.ReadBytes(readHeader(reader, 0x02));
				byte[] exponent = reader.ReadBytes(readHeader(reader, 0x02));
				return new RSAParameters { Modulus = trimZeros(modulus), Exponent = trimZeros(exponent) };
			}
		}

		static int readHeader(BinaryReader reader, byte tag)
		{
			if (reader.ReadByte() != tag)
			{
				throw new CryptographicException("Not an RSA public key");
			}
			int length = reader.ReadByte();
			if ((length & 0x80) != 0)
			{
				int count = length & 0x7F;
				length = 0;
				for (int i = 0; i < count; i++)
				{
					length = (length << 8) | reader.ReadByte();
				}
			}
			return length;
		}

		static byte[] trimZeros(byte[] value)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0)
			{
				start++;
			}
			byte[] result = new byte[value.Length - start];
			Buffer.BlockCopy(value, start, result, 0, result.Length);
			return result;
		}

		static byte[] derInteger(byte[] value)
		{
			value = trimZeros(value);
			if ((value[0] & 0x80) != 0)
			{
				byte[] positive = new byte[value.Length + 1];
				Buffer.BlockCopy(value, 0, positive, 1, value.Length);
				value = positive;
			}
			return derElement(0x02, value);
		}

		static byte[] derSequence(params byte[][] items)
		{
			using (var content = new MemoryStream())
			{
				foreach (byte[] item in items)
				{
					content.Write(item, 0, item.Length);
				}
				return derElement(0x30, content.ToArray());
			}
		}

		static byte[] derElement(byte tag, byte[] content)
		{
			using (var element = new MemoryStream())
			{
				element.WriteByte(tag);
				if (content.Length < 0x80)
				{
					element.WriteByte((byte)content.Length);
				}
				else
				{
					byte[] length = BitConverter.GetBytes(content.Length);
					Array.Reverse(length);
					int skip = 0;
					while (length[skip] == 0)
					{
						skip++;
					}
					element.WriteByte((byte)(0x80 | (length.Length - skip)));
					element.Write(length, skip, length.Length - skip);
				}
				element.Write(content, 0, content.Length);
				return element.ToArray();
			}
		}
	}
}
