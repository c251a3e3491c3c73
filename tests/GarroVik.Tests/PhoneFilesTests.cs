using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using Foundation;
using quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
	// The phone's file transfer and clipboard, each run through the app's screens and code against the two
	// stand-ins, signed in through the sign-in window with the phone from the server's device list.
	[Collection ("Screens")]
	public class PhoneFilesTests
	{
		static bool Until (Func<bool> done) => SpinWait.SpinUntil (done, 15000);

		// Drops the files on the view, as Finder's drag does.
		static void Drop (NSView view, params string [] paths)
		{
			var board = new NSPasteboard ();
			foreach (var path in paths)
				board.SetStringForType (NSUrl.FromFilename (path).AbsoluteString, AirHelper.DraggingPasteboardKey);
			view.PerformDragOperation (new NSDraggingInfo { DraggingPasteboard = board });
		}

		// File Transfer: texts typed and sent, and a file dropped on the text box, land in the phone's
		// storage, and a dropped folder once the account may send folders; a file that the phone sends reaches the received-files folder through the app's file server.
		[Fact]
		public void FileTransferSendsAndReceives ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				ScreenTests.Outlet<NSButton> (mc, "btnFileTrans").PerformClick (null);
				var files = (FileTransController)PanelScreenTests.Field<System.Collections.Generic.Dictionary<ViewKeyEnum, ICWindow>> (mc, "_views") [ViewKeyEnum.FileTrans];
				ScreenTests.Outlet<NSTableView> (files, "tbvDevices").SelectRow (0, false);
				Assert.Same (phone, files.CurrentDevice);
				var text = ScreenTests.Outlet<NSTextView> (files, "txtContent");
				text.Value = "hello phone";
				var send = ScreenTests.Outlet<NSButton> (files, "btnSend");
				send.PerformClick (null);
				// Texts typed after a send go too: one by Send, one by Return.
				text.InsertText (new NSString ("and eggs"));
				send.PerformClick (null);
				text.InsertText (new NSString ("and tea"));
				text.Delegate.DoCommandBySelector (text, new ObjCRuntime.Selector ("insertNewline:"));
				string sent = Path.Combine (Path.GetTempPath (), "note-" + Guid.NewGuid ().ToString ("N") + ".txt");
				File.WriteAllText (sent, "a note");
				Drop (ScreenTests.Outlet<NSTextView> (files, "txtContent"), sent);
				string inbox = Path.Combine (StandIns.PhoneData, "storage", "Download");
				Assert.True (Until (() => File.Exists (Path.Combine (inbox, Path.GetFileName (sent)))));
				// A dropped folder goes only where the account's allowSendFolder (a paid feature) allows it: the first
				// drop is refused. The server's user record answers it off, and the built sign-in reads it nowhere, so the
				// test sets it itself, as a paid account's record would.
				string folder = Directory.CreateDirectory (Path.Combine (Path.GetTempPath (), "album-" + Guid.NewGuid ().ToString ("N"))).FullName;
				File.WriteAllText (Path.Combine (folder, "a.txt"), "in the album");
				var user = AirSocket.Shares.User;
				bool allowed = user.AllowSendFolder;
				Drop (ScreenTests.Outlet<NSTextView> (files, "txtContent"), folder);
				user.AllowSendFolder = true;
				try {
					Drop (ScreenTests.Outlet<NSTextView> (files, "txtContent"), folder);
				} finally {
					user.AllowSendFolder = allowed;
				}
				string album = Path.Combine (inbox, Path.GetFileName (folder), "a.txt");
				Assert.True (Until (() => File.Exists (album) && File.ReadAllText (album) == "in the album"));
				Assert.Single (PanelScreenTests.Field<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<TaskInfo>>> (files, "_dictTask") [phone.DeviceID], t => t.IsDirectory);
				string texts = Path.Combine (inbox, "texts.txt");
				Assert.True (Until (() => File.Exists (texts) && File.ReadAllText (texts) == "hello phone\nand eggs\nand tea\n"));
				// The sent text hides only the phone's notifications about it, not every later one.
				Assert.False (AirConfig.Shares.IsFileNotifyFiltered (phone.DeviceID, "Chat: are you there"));
				string photo = Path.Combine (StandIns.PhoneData, "storage", "Download", "photo-" + Guid.NewGuid ().ToString ("N") + ".png");
				File.Copy (Path.Combine (StandIns.PhoneData, "storage", "DCIM", "Camera", "IMG_0001.png"), photo);
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("sendfile " + photo));
				string received = Path.Combine (AirConfig.Share.ReceivedFilePath, Path.GetFileName (photo));
				Assert.True (Until (() => File.Exists (received) && new FileInfo (received).Length == new FileInfo (photo).Length));
				var names = new [] { "hello phone", Path.GetFileName (sent), Path.GetFileName (photo) };
				var listed = PanelScreenTests.Field<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<TaskInfo>>> (files, "_dictTask") [phone.DeviceID];
				Assert.True (Until (() => names.All (n => listed.Any (t => t.FileName == n || t.Body == n))));
				// The received file, once complete, leaves the list of files still coming in.
				var got = listed.First (t => t.FileName == Path.GetFileName (photo));
				Assert.True (Until (() => TransferManager.Shares.GetReceiveTask (got.Identify) == null));
				// A phone that stops sending inside a header has its connection closed by the app's file server.
				using (var drop = new System.Net.Sockets.TcpClient (SeldeVia.Common.GetIPAddress (), int.Parse (AirFileServer.FILE_SERVER_PORT))) {
					drop.GetStream ().Write (new byte [] { 0, 0, 0, 64, (byte)'{' }, 0, 5);
					drop.Client.Shutdown (System.Net.Sockets.SocketShutdown.Send);
					Assert.True (drop.Client.Poll (15000000, System.Net.Sockets.SelectMode.SelectRead) && drop.Client.Available == 0);
				}
				// The history is read back from AirFileTransfer05.db, as the next start opens it.
				var db = quameVik.Android.AirFileTransferDB.Shares;
				db.Dispose ();
				Assert.True (db.Reload ());
				var kept = db.GetFileTransfersWithDate (phone, "", 100);
				Assert.All (names, n => Assert.Contains (kept, t => t.FileName == n || t.Body == n));
			});
		}

		// Clipboard: a text copied on the desktop reaches the phone's clipboard; one copied on the phone reaches
		// the desktop's pasteboard. The watcher is the one that this sign-in makes: the user is signed out (which
		// stops the watcher that an earlier sign-in made) and that watcher dropped. The main loop runs on its own
		// thread, as NSApplication.Main runs it (until it runs, the stand-in takes every thread for the main one),
		// so the sign-in's login thread is not the main one.
		[Fact]
		public void ClipboardGoesBothWays ()
		{
			AirSocket.Shares.Logout ();
			typeof (PasteboardWatcher).GetField ("sharedWatcher", BindingFlags.Static | BindingFlags.NonPublic).SetValue (null, null);
			var loop = typeof (NSObject).Assembly.GetType ("Foundation.MainLoop");
			var main = new Thread (() => loop.GetMethod ("Run").Invoke (null, null));
			main.Start ();
			try {
				Assert.True (Until (() => !NSThread.IsMain));
				PhoneJobsTests.WithPhone ((phone, mc) => {
					var board = NSPasteboard.GeneralPasteboard;
					board.DeclareTypes (new [] { NSPasteboard.NSStringType.ToString () }, null);
					board.SetStringForType ("from the desktop", NSPasteboard.NSStringType);
					string clipboard = Path.Combine (StandIns.PhoneData, "clipboard.txt");
					Assert.True (Until (() => File.ReadAllText (clipboard) == "from the desktop"));
					Assert.StartsWith ("ok", StandIns.PhoneCommand ("clipboard from the phone"));
					Assert.True (Until (() => board.GetStringForType (NSPasteboard.NSStringType) == "from the phone"));
				});
			} finally {
				// The loop stops, and the stand-in is left as the other tests have it: no loop, its queue run.
				loop.GetField ("mainThread", BindingFlags.Static | BindingFlags.NonPublic).SetValue (null, null);
				loop.GetMethod ("Stop").Invoke (null, null);
				main.Join ();
				loop.GetField ("stopped", BindingFlags.Static | BindingFlags.NonPublic).SetValue (null, false);
				PhoneJobsTests.RunMainLoop ();
			}
		}
	}
}
