using System.Text;
using Xunit;

namespace GarroVik.Tests
{
	public class ConstantsTests
	{
		// The upload checks each block against the server's CRC32 (IEEE): the check value of "123456789".
		[Fact]
		public void Crc32OfTheCheckString ()
		{
			var data = Encoding.ASCII.GetBytes ("123456789xyz");
			Assert.Equal (0xCBF43926u, GarroVik.Qiniu.CRC32.CheckSumBytes (data, 9));
		}

		// Our public key goes to the phone in Java's form; what is encrypted with it comes back with our private key.
		[Fact]
		public void RsaKeyInJavaFormRoundTrips ()
		{
			var privateKeyXml = RSAEncryption.GenerateRSAKeys ();
			var publicKey = RSAEncryption.GetRSAPublicKey (privateKeyXml);
			Assert.StartsWith ("MIGfMA0GCSqGSIb3DQEBAQUAA4GN", publicKey);
			var encrypted = RSAEncryption.EncryptRSAToJava (publicKey, "0123456789abcdef");
			Assert.Equal ("0123456789abcdef", RSAEncryption.DecryptRSAFromJava (privateKeyXml, encrypted));
		}

		// Contacts are grouped by the first letter of "full spelling,initials".
		[Fact]
		public void PinYinOfAName ()
		{
			Assert.Equal ("ZhangSan Tom", PinYinClass.MakePinYin ("张三 Tom", PinYinOptions.KeepExceptAsciiChar));
			Assert.Equal ("ZGTom", PinYinClass.MakePinYin ("中国 Tom", PinYinOptions.FirstCharacterOnly));
		}
	}
}
