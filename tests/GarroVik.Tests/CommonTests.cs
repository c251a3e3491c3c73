using System.Security.Cryptography;
using System.Text;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	public class CommonTests
	{
		// DES with the app's key, as AirHelper uses it: ECB both ways, and a wrong key gives null.
		[Fact]
		public void DesDecryptsWhatItEncrypted ()
		{
			var data = Encoding.UTF8.GetBytes ("{\"acct\":\"a@b.c\"}");
			var hex = Common.ToHexString (Common.EncryptDES (data, AirCommon.Get_New_Key, AirCommon.Get_New_Key, CipherMode.ECB, PaddingMode.PKCS7));
			var back = Common.DecryptDES (Common.FromHexString (hex), AirCommon.Get_New_Key, AirCommon.Get_New_Key, CipherMode.ECB, PaddingMode.PKCS7);
			Assert.Equal (data, back);
			Assert.Null (Common.DecryptDES (Common.FromHexString (hex), Encoding.UTF8.GetBytes ("OTHERKEY"), Encoding.UTF8.GetBytes ("OTHERKEY"), CipherMode.ECB, PaddingMode.PKCS7));
		}

		// The version number orders as the phone's does (3.2.0 is 30200): 1.0.9194 is 19194.
		[Fact]
		public void VersionNumberFollowsTheSoftVersion ()
		{
			Assert.Equal ("1.0.9194", Common.GetSoftVersion ());
			Assert.Equal (19194, Common.GetVersionNumber ());
		}
	}
}
