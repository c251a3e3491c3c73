// Stand-in for Apple's frameworks (Xamarin.Mac): NSTask starts a program with
// System.Diagnostics.Process; an NSPipe set as its standard output is read through NSFileHandle.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Foundation
{
	public partial class NSTask : NSObject
	{
		Process process;

		public NSTask () { }

		public string LaunchPath { get; set; }
		public string [] Arguments { get; set; }
		public string CurrentDirectoryPath { get; set; }
		public NSObject StandardOutput { get; set; }

		public void Launch ()
		{
			// As Apple's NSTask, the launch path is not looked up on PATH: one that is not there raises.
			if (!File.Exists (Path.Combine (CurrentDirectoryPath ?? Directory.GetCurrentDirectory (), LaunchPath ?? "")))
				throw new InvalidOperationException ("launch path not accessible");
			var info = new ProcessStartInfo (LaunchPath, string.Join (" ", (Arguments ?? new string [0]).Select (Quote))) {
				UseShellExecute = false,
				WorkingDirectory = CurrentDirectoryPath ?? string.Empty,
			};
			var pipe = StandardOutput as NSPipe;
			info.RedirectStandardOutput = pipe != null;
			process = Process.Start (info);
			if (pipe != null)
				pipe.ReadHandle.stream = process.StandardOutput.BaseStream;
		}

		static string Quote (string arg)
		{
			if (arg.Length > 0 && arg.IndexOfAny (new [] { ' ', '\t', '"', '\'', '\\' }) < 0)
				return arg;
			return "\"" + arg.Replace ("\\", "\\\\").Replace ("\"", "\\\"") + "\"";
		}

		public void WaitUntilExit ()
		{
			if (process != null)
				process.WaitForExit ();
		}
	}

	public partial class NSPipe : NSObject
	{
		readonly NSFileHandle readHandle = new NSFileHandle ();

		public NSPipe () { }

		public NSFileHandle ReadHandle { get { return readHandle; } }
	}

	public partial class NSFileHandle : NSObject
	{
		internal Stream stream;

		public NSData ReadDataToEndOfFile ()
		{
			if (stream == null)
				return new NSData ();
			return NSData.FromStream (stream);
		}

		public void CloseFile ()
		{
			if (stream != null)
				stream.Dispose ();
		}
	}
}
