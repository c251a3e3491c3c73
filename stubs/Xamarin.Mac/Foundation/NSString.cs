// Stand-in for Apple's frameworks (Xamarin.Mac): NSString, a .NET string in an NSObject.
using System;
using System.IO;
using System.Linq;

namespace Foundation
{
	public partial class NSString : NSObject, IComparable<NSString>
	{
		readonly string value;

		public static readonly NSString Empty = new NSString (string.Empty);

		public NSString () : this (string.Empty) { }
		public NSString (string str) { value = str ?? string.Empty; }

		public nint Length { get { return value.Length; } }

		public static string FromHandle (IntPtr usrhandle)
		{
			var str = ObjCRuntime.Runtime.GetNSObject (usrhandle);
			return str == null ? null : str.ToString ();
		}

		public static implicit operator string (NSString str) { return str == null ? null : str.value; }
		public static explicit operator NSString (string str) { return str == null ? null : new NSString (str); }

		public static bool operator == (NSString a, NSString b)
		{
			if (ReferenceEquals (a, b)) return true;
			if ((object)a == null || (object)b == null) return false;
			return a.value == b.value;
		}
		public static bool operator != (NSString a, NSString b) { return !(a == b); }

		public override bool Equals (object obj)
		{
			var other = obj as NSString;
			return (object)other != null && other.value == value;
		}
		public override int GetHashCode () { return value.GetHashCode (); }
		public override string ToString () { return value; }
		public int CompareTo (NSString other) { return string.CompareOrdinal (value, other == null ? null : other.value); }

		// The parts of a path as Cocoa gives them: "/" first for an absolute path, then each name.
		public string [] PathComponents {
			get {
				var parts = value.Split (new [] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList ();
				if (value.StartsWith ("/", StringComparison.Ordinal))
					parts.Insert (0, "/");
				return parts.ToArray ();
			}
		}

		public NSString LastPathComponent { get { return new NSString (Path.GetFileName (value.TrimEnd ('/'))); } }
		public NSString PathExtension { get { return new NSString (Path.GetExtension (value).TrimStart ('.')); } }
		public NSString DeleteLastPathComponent () { return new NSString (Path.GetDirectoryName (value.TrimEnd ('/')) ?? string.Empty); }
		public NSString AppendPathComponent (NSString component) { return new NSString (Path.Combine (value, component)); }
		public NSString ExpandTildeInPath () { return new NSString (value.StartsWith ("~", StringComparison.Ordinal) ? Environment.GetEnvironmentVariable ("HOME") + value.Substring (1) : value); }
	}
}
