// Stand-in for Apple's frameworks (Xamarin.Mac): NSSearchPath gives the user's ~/Library folders
// under $HOME.
using System;
using System.IO;

namespace Foundation
{
	public enum NSSearchPathDirectory : ulong
	{
		ApplicationDirectory = 1,
		LibraryDirectory = 5,
		UserDirectory = 7,
		DocumentationDirectory = 8,
		DocumentDirectory = 9,
		DesktopDirectory = 12,
		CachesDirectory = 13,
		ApplicationSupportDirectory = 14,
		DownloadsDirectory = 15,
		MoviesDirectory = 17,
		MusicDirectory = 18,
		PicturesDirectory = 19,
		TrashDirectory = 102,
	}

	[Flags]
	public enum NSSearchPathDomain : ulong
	{
		None = 0,
		User = 1,
		Local = 2,
		Network = 4,
		System = 8,
		All = 0xffff,
	}

	public static class NSSearchPath
	{
		public static string [] GetDirectories (NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
		{
			var home = Environment.GetEnvironmentVariable ("HOME") ?? Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);
			var root = expandTilde ? home : "~";
			string sub;
			switch (directory) {
			case NSSearchPathDirectory.ApplicationDirectory: sub = "Applications"; break;
			case NSSearchPathDirectory.LibraryDirectory: sub = "Library"; break;
			case NSSearchPathDirectory.UserDirectory: sub = string.Empty; break;
			case NSSearchPathDirectory.DocumentationDirectory: sub = "Library/Documentation"; break;
			case NSSearchPathDirectory.DocumentDirectory: sub = "Documents"; break;
			case NSSearchPathDirectory.DesktopDirectory: sub = "Desktop"; break;
			case NSSearchPathDirectory.CachesDirectory: sub = "Library/Caches"; break;
			case NSSearchPathDirectory.ApplicationSupportDirectory: sub = "Library/Application Support"; break;
			case NSSearchPathDirectory.DownloadsDirectory: sub = "Downloads"; break;
			case NSSearchPathDirectory.MoviesDirectory: sub = "Movies"; break;
			case NSSearchPathDirectory.MusicDirectory: sub = "Music"; break;
			case NSSearchPathDirectory.PicturesDirectory: sub = "Pictures"; break;
			case NSSearchPathDirectory.TrashDirectory: sub = ".Trash"; break;
			default: sub = "Library"; break;
			}
			return new [] { sub.Length == 0 ? root : Path.Combine (root, sub) };
		}
	}
}
