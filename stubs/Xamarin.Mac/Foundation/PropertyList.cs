// Stand-in for Apple's frameworks (Xamarin.Mac): reads and writes XML property lists (dict, array,
// string, integer, real, true/false, data, date), for NSDictionary files and NSUserDefaults.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Foundation
{
	static class PropertyList
	{
		public static NSObject ReadFile (string file)
		{
			if (!File.Exists (file))
				return null;
			try {
				var root = XDocument.Load (file).Root;
				var top = root.Name == "plist" ? root.Elements ().FirstOrDefault () : root;
				return top == null ? null : Read (top);
			} catch (Exception) {
				return null;
			}
		}

		static NSObject Read (XElement e)
		{
			switch (e.Name.LocalName) {
			case "dict":
				var d = new NSMutableDictionary ();
				NSString key = null;
				foreach (var c in e.Elements ()) {
					if (c.Name == "key")
						key = new NSString (c.Value);
					else if (key != null) {
						d.Add (key, Read (c));
						key = null;
					}
				}
				return d;
			case "array":
				var a = new NSMutableArray ();
				foreach (var c in e.Elements ())
					a.Add (Read (c));
				return a;
			case "integer": return new NSNumber (long.Parse (e.Value, CultureInfo.InvariantCulture));
			case "real": return new NSNumber (double.Parse (e.Value, CultureInfo.InvariantCulture));
			case "true": return new NSNumber (true);
			case "false": return new NSNumber (false);
			case "data": return NSData.FromArray (Convert.FromBase64String (e.Value));
			case "date": return new NSString (e.Value);
			default: return new NSString (e.Value);
			}
		}

		public static bool WriteFile (NSObject value, string file, bool atomically)
		{
			try {
				var doc = new XDocument (new XDeclaration ("1.0", "UTF-8", null),
					new XDocumentType ("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
					new XElement ("plist", new XAttribute ("version", "1.0"), Write (value)));
				var dir = Path.GetDirectoryName (Path.GetFullPath (file));
				Directory.CreateDirectory (dir);
				var target = atomically ? file + ".tmp" : file;
				doc.Save (target);
				if (atomically) {
					if (File.Exists (file))
						File.Delete (file);
					File.Move (target, file);
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}

		static XElement Write (NSObject value)
		{
			var dict = value as NSDictionary;
			if (dict != null)
				return new XElement ("dict", dict.SelectMany (p => new [] { new XElement ("key", p.Key.ToString ()), Write (p.Value) }));
			var array = value as NSArray;
			if (array != null)
				return new XElement ("array", array.Select (Write));
			var data = value as NSData;
			if (data != null)
				return new XElement ("data", Convert.ToBase64String (data.ToArray ()));
			var number = value as NSNumber;
			if (number != null) {
				var v = number.Value;
				if (v is bool)
					return new XElement ((bool)v ? "true" : "false");
				if (v is double || v is float)
					return new XElement ("real", number.DoubleValue.ToString ("R", CultureInfo.InvariantCulture));
				return new XElement ("integer", number.ToString ());
			}
			return new XElement ("string", value == null ? string.Empty : value.ToString ());
		}
	}
}
