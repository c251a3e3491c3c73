// Stand-in for Apple's frameworks (Xamarin.Mac): NSUrl over System.Uri.
using System;

namespace Foundation
{
	public partial class NSUrl : NSObject
	{
		readonly Uri uri;
		readonly string text;

		public NSUrl (string urlString)
		{
			if (urlString == null)
				throw new ArgumentNullException ("urlString");
			text = urlString;
			uri = new Uri (urlString, UriKind.RelativeOrAbsolute);
		}

		public NSUrl (string path, bool isDir) : this (new Uri (System.IO.Path.GetFullPath (path)).AbsoluteUri + (isDir && !path.EndsWith ("/", StringComparison.Ordinal) ? "/" : string.Empty))
		{
		}

		public static NSUrl FromString (string s)
		{
			Uri ignored;
			if (s == null || !Uri.TryCreate (s, UriKind.RelativeOrAbsolute, out ignored))
				return null;
			return new NSUrl (s);
		}

		public static NSUrl FromFilename (string path) { return new NSUrl (path, false); }
		public static NSUrl CreateFileUrl (string [] pathComponents) { return new NSUrl (System.IO.Path.Combine (pathComponents), false); }

		public NSUrl AbsoluteUrl { get { return this; } }
		public string AbsoluteString { get { return uri.IsAbsoluteUri ? uri.AbsoluteUri : text; } }
		public bool IsFileUrl { get { return uri.IsAbsoluteUri && uri.IsFile; } }
		public string Path { get { return uri.IsAbsoluteUri ? (uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString (uri.AbsolutePath)) : text; } }
		public string Host { get { return uri.IsAbsoluteUri ? uri.Host : null; } }
		public string Scheme { get { return uri.IsAbsoluteUri ? uri.Scheme : null; } }
		public string Query { get { return uri.IsAbsoluteUri && uri.Query.Length > 0 ? uri.Query.Substring (1) : null; } }
		public NSNumber Port { get { return uri.IsAbsoluteUri ? new NSNumber (uri.Port) : null; } }
		public string LastPathComponent { get { return System.IO.Path.GetFileName (Path.TrimEnd ('/')); } }
		public string PathExtension { get { return System.IO.Path.GetExtension (Path).TrimStart ('.'); } }
		public string RelativePath { get { return Path; } }

		internal Uri Uri { get { return uri; } }

		public override bool Equals (object obj)
		{
			var other = obj as NSUrl;
			return other != null && other.AbsoluteString == AbsoluteString;
		}
		public override int GetHashCode () { return AbsoluteString.GetHashCode (); }
		public override string ToString () { return AbsoluteString; }

		public static implicit operator NSUrl (string s) { return FromString (s); }
	}
}
