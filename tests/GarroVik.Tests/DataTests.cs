using System.IO;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	public class DataTests
	{
		// The config ini as AirSetting writes it: a key is set once in its section, other
		// sections stay, a missing key reads as empty.
		[Fact]
		public void IniKeysRoundTripBySection ()
		{
			var ini = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName (), "Config.ini");
			IniClass.SetIniSectionKey ("MirrorOptions", "fps", "30", ini);
			IniClass.SetIniSectionKey ("Setting", "UniqueID", "abc", ini);
			IniClass.SetIniSectionKey ("MirrorOptions", "fps", "60", ini);
			IniClass.SetIniSectionKey ("MirrorOptions", "quality", "2", ini);
			Assert.Equal ("60", IniClass.GetIniSectionKey ("MirrorOptions", "fps", ini));
			Assert.Equal ("2", IniClass.GetIniSectionKey ("mirroroptions", "QUALITY", ini));
			Assert.Equal ("abc", IniClass.GetIniSectionKey ("Setting", "UniqueID", ini));
			Assert.Equal ("", IniClass.GetIniSectionKey ("Setting", "fps", ini));
			Assert.Equal (new[] { "[MirrorOptions]", "fps=60", "quality=2", "[Setting]", "UniqueID=abc" }, File.ReadAllLines (ini));
		}

		// The contacts' latest time, as the contact sync reads and sets it for each of the account's phones, is
		// each phone's own: a second phone's is not the one read for the first.
		[Fact]
		public void LatestContactTimeIsEachPhones ()
		{
			var config = new AirConfig ();
			string first = Path.GetRandomFileName (), second = Path.GetRandomFileName ();
			Assert.Equal (0, config.GetLatestContactTime (first));
			config.SetLatestContactTime (first, "1000");
			Assert.Equal (0, config.GetLatestContactTime (second));
			config.SetLatestContactTime (second, "500");
			Assert.Equal (1000, config.GetLatestContactTime (first));
			Assert.Equal (500, config.GetLatestContactTime (second));
		}

		// The phone's label numbers, as GarrovikContact reads them, become the app's labels;
		// an unknown number reads as Other, an unknown IM protocol as Custom.
		[Fact]
		public void PhoneLabelNumbersBecomeLabels ()
		{
			Assert.Equal (LabelType.Mobile, MergeContactVM.GetPhoneType ((PhoneDefine.PhoneType)2));
			Assert.Equal (LabelType.WorkFax, MergeContactVM.GetPhoneType ((PhoneDefine.PhoneType)4));
			Assert.Equal (LabelType.Other, MergeContactVM.GetPhoneType ((PhoneDefine.PhoneType)99));
			Assert.Equal (LabelType.Birthday, MergeContactVM.GetEventType ((EventDefine.EventType)3));
			Assert.Equal (IMType.QQ, MergeContactVM.GetIMType ((ExternalAccountType)4));
			Assert.Equal (IMType.Custom, MergeContactVM.GetIMType ((ExternalAccountType)(-1)));
		}
	}
}
