// Stand-in for Apple's frameworks (Xamarin.Mac): NSBundle. The main bundle is the folder of the
// running .exe. Where that folder is a bundle's Contents/MacOS, the bundle is the enclosing
// X.app, its resources are in Contents/Resources and its identifier comes from Contents/Info.plist.
// A localized string is read from the bundle's <table>.strings (Localizable.strings by default), a
// plain file of "key" = "value"; lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Foundation
{
	public partial class NSBundle : NSObject
	{
		static NSBundle main;
		readonly string path;

		NSBundle (string path) { this.path = path; }

		public static NSBundle MainBundle {
			get {
				if (main == null) {
					var entry = Assembly.GetEntryAssembly ();
					var dir = entry != null ? Path.GetDirectoryName (entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
					main = new NSBundle (BundleOf (dir));
				}
				return main;
			}
		}

		public static NSBundle FromPath (string path) { return Directory.Exists (path) ? new NSBundle (path) : null; }

		// The bundle that holds a program folder: X.app for X.app/Contents/MacOS, else the folder itself.
		internal static string BundleOf (string exeDir)
		{
			exeDir = Path.GetFullPath (exeDir).TrimEnd ('/');
			if (exeDir.Length == 0)
				return "/";
			var contents = Path.GetDirectoryName (exeDir);
			if (Path.GetFileName (exeDir) == "MacOS" && contents != null && Path.GetFileName (contents) == "Contents")
				return Path.GetDirectoryName (contents);
			return exeDir;
		}

		public string BundlePath { get { return path; } }

		bool IsAppBundle { get { return Directory.Exists (Path.Combine (path, "Contents")); } }

		public string ResourcePath { get { return IsAppBundle ? Path.Combine (path, "Contents", "Resources") : path; } }
		public string ExecutablePath {
			get {
				var exe = Assembly.GetEntryAssembly ();
				return exe != null ? Path.ChangeExtension (exe.Location, null) : null;
			}
		}
		public NSUrl BundleUrl { get { return new NSUrl (path, true); } }
		public NSUrl ResourceUrl { get { return new NSUrl (ResourcePath, true); } }

		public NSDictionary InfoDictionary { get { return InfoPlist.Read (Path.Combine (path, "Contents", "Info.plist")); } }

		public string BundleIdentifier {
			get {
				var id = InfoDictionary.ObjectForKey (new NSString ("CFBundleIdentifier"));
				return id == null ? null : id.ToString ();
			}
		}

		public NSObject ObjectForInfoDictionary (string key) { return InfoDictionary.ObjectForKey (new NSString (key)); }

		public string PathForResource (string name, string ofType)
		{
			var file = string.IsNullOrEmpty (ofType) ? name : name + "." + ofType;
			var full = Path.Combine (ResourcePath, file);
			return File.Exists (full) || Directory.Exists (full) ? full : null;
		}

		public string PathForResource (string name, string ofType, string subpath)
		{
			return PathForResource (Path.Combine (subpath ?? string.Empty, name), ofType);
		}

		public NSUrl GetUrlForResource (string name, string fileExtension)
		{
			var p = PathForResource (name, fileExtension);
			return p == null ? null : new NSUrl (p, false);
		}

		// Each .strings file read once, by its path (null where there is none): the app asks for its texts a string at a time.
		static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>> ();

		public string LocalizedString (string key, string value, string table)
		{
			var file = Path.Combine (ResourcePath, (string.IsNullOrEmpty (table) ? "Localizable" : table) + ".strings");
			Dictionary<string, string> strings;
			lock (tables)
				if (!tables.TryGetValue (file, out strings))
					tables [file] = strings = Strings (file);
			string text;
			return strings != null && strings.TryGetValue (key, out text) ? text : string.IsNullOrEmpty (value) ? key : value;
		}

		// The "key" = "value"; lines of a .strings file; the first of a key counts.
		static Dictionary<string, string> Strings (string file)
		{
			if (!File.Exists (file))
				return null;
			var strings = new Dictionary<string, string> ();
			foreach (Match m in Regex.Matches (File.ReadAllText (file), @"""((?:[^""\\]|\\.)*)""\s*=\s*""((?:[^""\\]|\\.)*)""\s*;")) {
				var key = Regex.Unescape (m.Groups [1].Value);
				if (!strings.ContainsKey (key))
					strings [key] = Regex.Unescape (m.Groups [2].Value);
			}
			return strings;
		}

		public string LocalizedString (string key, string comment)
		{
			return key;
		}
	}

	// Reads the key and string pairs of an XML property list.
	static class InfoPlist
	{
		public static NSDictionary Read (string file)
		{
			var d = new NSMutableDictionary ();
			if (!File.Exists (file))
				return d;
			var dict = XDocument.Load (file).Root.Element ("dict");
			if (dict == null)
				return d;
			string key = null;
			foreach (var e in dict.Elements ()) {
				if (e.Name == "key")
					key = e.Value;
				else if (key != null) {
					d.Add (new NSString (key), new NSString (e.Value));
					key = null;
				}
			}
			return d;
		}
	}
}
