// Stand-in for Apple's frameworks (Xamarin.Mac): NSLocale from the .NET current culture; en_US
// where the culture is the invariant one.
using System;
using System.Globalization;

namespace Foundation
{
	public partial class NSLocale : NSObject
	{
		readonly CultureInfo culture;

		NSLocale (CultureInfo culture) { this.culture = culture; }

		public static NSLocale CurrentLocale {
			get {
				var c = CultureInfo.CurrentCulture;
				return new NSLocale (string.IsNullOrEmpty (c.Name) ? new CultureInfo ("en-US") : c);
			}
		}

		public string LocaleIdentifier { get { return culture.Name.Replace ('-', '_'); } }

		public string CountryCode {
			get {
				try {
					return new RegionInfo (culture.Name).TwoLetterISORegionName;
				} catch (ArgumentException) {
					return null;
				}
			}
		}
	}
}
