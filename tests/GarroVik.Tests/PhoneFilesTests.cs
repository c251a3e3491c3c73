using System;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
	// The phone's file transfer and clipboard, each run through the app's screens and code against the phone
	// stand-in, with the account's phone linked as the app links it (its LAN address and file port as the
	// server's device list gives them).
	[Collection ("Screens")]
	public class PhoneFilesTests
	{
		static void WithLinkedPhone (Action<AirDevice> test)
		{
			StandIns.Start ();
			var socket = AirSocket.Shares;
			var list = (JsonArray)JsonParser.ParseJson ("[{\"account_id\":\"10001\",\"deviceId\":\"a1b2c3d4e5f60718\",\"name\":\"Test Phone\",\"model\":\"Pixel 7\",\"appVersion\":\"40306000\",\"is_pc\":1,\"netOpts\":{\"ip\":\"127.0.0.1\",\"port\":" + StandIns.PhonePort + ",\"file_port\":" + StandIns.PhonePort + "}}]");
			socket.User = new AirUser { AccountId = "10001", Account = StandIns.Account, NickName = "Test User" };
			var phone = AirDevice.Convert ("10001", null, list).Single ();
			socket.User.Devices.Add (phone);
			try {
				Assert.True (socket.LinkDevice (phone, false, AirLinkDeviceType.Interface, "PhoneFilesTests"));
				ScreenTests.WithAppDelegate (() => test (phone));
			} finally {
				phone.PipeWebSocket.Close ("PhoneFilesTests");
				AirMirrorManager.Shares.Remove (phone);
				socket.User = null;
			}
		}

		static bool Until (Func<bool> done) => SpinWait.SpinUntil (done, 15000);

		// The screens' first requests may make the app link the phone again; this waits until it is back.
		static void Linked (AirDevice phone)
		{
			Thread.Sleep (1500);
			Assert.True (Until (() => phone.IsLan () && phone.PipeWebSocket.IsAlive));
		}

		// Runs what the app has queued for its main loop, as the loop would.
		static void RunMainLoop ()
		{
			var loop = typeof (NSObject).Assembly.GetType ("Foundation.MainLoop");
			var gate = loop.GetField ("gate", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue (null);
			var queue = (System.Collections.Generic.Queue<Action>)loop.GetField ("queue", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue (null);
			while (true) {
				Action next;
				lock (gate) {
					if (queue.Count == 0)
						return;
					next = queue.Dequeue ();
				}
				next ();
			}
		}

		// Drops the files on the view, as Finder's drag does.
		static void Drop (NSView view, params string [] paths)
		{
			var board = new NSPasteboard ();
			foreach (var path in paths)
				board.SetStringForType (NSUrl.FromFilename (path).AbsoluteString, AirHelper.DraggingPasteboardKey);
			view.PerformDragOperation (new NSDraggingInfo { DraggingPasteboard = board });
		}

		// File Transfer: a text typed and sent, and a file dropped on the text box, land in the phone's
		// storage; both stay in the history.
		[Fact]
		public void FileTransferSendsTextAndFileToThePhone ()
		{
			WithLinkedPhone (phone => {
				new MainWindowController ();
				var mc = AppDelegate.Share.MCController;
				ScreenTests.StandardError (() => mc.ShowWindow (null));
				ScreenTests.Outlet<NSButton> (mc, "btnFileTrans").PerformClick (null);
				var files = (FileTransController)PanelScreenTests.Field<System.Collections.Generic.Dictionary<ViewKeyEnum, ICWindow>> (mc, "_views") [ViewKeyEnum.FileTrans];
				var devices = ScreenTests.Outlet<NSTableView> (files, "tbvDevices");
				devices.SelectRow (0, false);
				Assert.Same (phone, files.CurrentDevice);
				Linked (phone);
				ScreenTests.Outlet<NSTextView> (files, "txtContent").Value = "hello phone";
				ScreenTests.Outlet<NSButton> (files, "btnSend").PerformClick (null);
				string sent = Path.Combine (Path.GetTempPath (), "note-" + Guid.NewGuid ().ToString ("N") + ".txt");
				File.WriteAllText (sent, "a note");
				Drop (ScreenTests.Outlet<NSTextView> (files, "txtContent"), sent);
				string inbox = Path.Combine (StandIns.PhoneData, "storage", "Download");
				Assert.True (Until (() => File.Exists (Path.Combine (inbox, Path.GetFileName (sent)))));
				Assert.True (Until (() => File.Exists (Path.Combine (inbox, "texts.txt"))));
				Assert.Equal ("hello phone\n", File.ReadAllText (Path.Combine (inbox, "texts.txt")));
			});
		}
	
		// Clipboard: a text copied on the desktop reaches the phone's clipboard; one copied on the phone reaches
		// the desktop's pasteboard.
		[Fact]
		public void ClipboardGoesBothWays ()
		{
			WithLinkedPhone (phone => {
				var board = NSPasteboard.GeneralPasteboard;
				board.DeclareTypes (new [] { NSPasteboard.NSStringType.ToString () }, null);
				board.SetStringForType ("from the desktop", NSPasteboard.NSStringType);
				string clipboard = Path.Combine (StandIns.PhoneData, "clipboard.txt");
				Assert.True (Until (() => File.ReadAllText (clipboard) == "from the desktop"));
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("clipboard from the phone"));
				Assert.True (Until (() => { RunMainLoop (); return board.GetStringForType (NSPasteboard.NSStringType) == "from the phone"; }));
			});
		}
	}
}
