// Stand-in for Apple's frameworks (Xamarin.Mac): NSFileManager over System.IO.
using System;
using System.IO;
using System.Linq;

namespace Foundation
{
	public partial class NSFileManager : NSObject
	{
		static readonly NSFileManager defaultManager = new NSFileManager ();

		public static NSFileManager DefaultManager { get { return defaultManager; } }

		public bool FileExists (string path) { return File.Exists (path) || Directory.Exists (path); }

		public bool FileExists (string path, ref bool isDirectory)
		{
			isDirectory = Directory.Exists (path);
			return isDirectory || File.Exists (path);
		}

		// The names of the entries of a folder, without its path.
		public string [] GetDirectoryContent (string path, out NSError error)
		{
			error = null;
			try {
				return Directory.GetFileSystemEntries (path).Select (Path.GetFileName).ToArray ();
			} catch (Exception e) {
				error = new NSError (new NSString ("NSCocoaErrorDomain"), 260, null, e.Message);
				return null;
			}
		}

		// The name shown for a file: its name, without the extension of an application.
		public string DisplayName (string path)
		{
			var name = Path.GetFileName (path.TrimEnd ('/'));
			return name.EndsWith (".app", StringComparison.Ordinal) ? Path.GetFileNameWithoutExtension (name) : name;
		}
	}
}
