// Stand-in for Apple's frameworks (Xamarin.Mac): NSUserDefaults. The standard defaults are read
// at start from ~/Library/Preferences/<bundle identifier, else program name>.plist under $HOME,
// then from the global domain, ~/Library/Preferences/.GlobalPreferences.plist.
using System;
using System.IO;
using System.Reflection;

namespace Foundation
{
	public partial class NSUserDefaults : NSObject
	{
		static NSUserDefaults standard;
		readonly NSDictionary values;

		NSUserDefaults (NSDictionary values) { this.values = values; }

		public static NSUserDefaults StandardUserDefaults {
			get {
				if (standard == null) {
					var name = NSBundle.MainBundle.BundleIdentifier;
					if (string.IsNullOrEmpty (name)) {
						var entry = Assembly.GetEntryAssembly ();
						name = entry != null ? entry.GetName ().Name : "mono";
					}
					standard = new NSUserDefaults (DomainFile (name) ?? new NSMutableDictionary ());
				}
				return standard;
			}
		}

		static NSDictionary DomainFile (string domain)
		{
			if (domain == "NSGlobalDomain")
				domain = ".GlobalPreferences";
			var folder = NSSearchPath.GetDirectories (NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.User) [0];
			return PropertyList.ReadFile (Path.Combine (folder, "Preferences", domain + ".plist")) as NSDictionary;
		}

		// The application's value, else the global domain's.
		NSObject Lookup (string key)
		{
			var k = new NSString (key);
			if (values.ContainsKey (k))
				return values.ObjectForKey (k);
			var global = DomainFile ("NSGlobalDomain");
			return global == null ? null : global.ObjectForKey (k);
		}

		public string StringForKey (string defaultName)
		{
			var value = Lookup (defaultName) as NSString;
			return value == null ? null : value.ToString ();
		}

		public NSDictionary PersistentDomainForName (string domainName) { return DomainFile (domainName); }
	}
}
