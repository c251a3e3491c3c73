using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Xunit;

namespace GarroVik.Tests
{
	// The nearby jobs from the start: File Transfer's Nearby entry and its start button search the LAN (Bonjour,
	// kept on loopback by StandIns), where the phone stand-in advertises itself.
	[Collection ("Screens")]
	public class NearbyTests
	{
		static void Until (Func<bool> done, string what)
		{
			Assert.True (SpinWait.SpinUntil (() => { PhoneJobsTests.RunMainLoop (); return done (); }, 30000), what);
		}

		// Signed in with the phone, File Transfer's Nearby entry selected and its start button clicked: the phone
		// found nearby, in the nearby view; then the menu-bar panel opened by a click on the status item.
		internal static void WithNearbyPhone (Action<AirDevice, FileTransController, MenubarPanelController> test)
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				ScreenTests.Outlet<NSButton> (mc, "btnFileTrans").PerformClick (null);
				var files = (FileTransController)PanelScreenTests.Field<Dictionary<ViewKeyEnum, ICWindow>> (mc, "_views") [ViewKeyEnum.FileTrans];
				var devices = ScreenTests.Outlet<NSTableView> (files, "tbvDevices");
				devices.SelectRow (((TBTableViewDataSourceForDevices)devices.DataSource).IndexOf (AirDeviceKey.NearbyKey), false);
				ScreenTests.Outlet<NSButton> (files, "btnStartNearby").PerformClick (null);
				Func<AirDevice> nearby = () => AirSocket.Shares.NearbyDevices.Find (d => d.DeviceID == phone.DeviceID && !d.DisConnected);
				Until (() => nearby () != null && ScreenTests.Outlet<NSCollectionView> (files, "collectionView").Content.Contains (nearby ()), "the phone in File Transfer's nearby view");
				var menubar = new MenubarController ();
				Assert.Contains ("NSWindow shown: MenubarPanelController", ScreenTests.StandardError (() => menubar.StatusItemView.MouseDown (null)));
				test (nearby (), files, AppDelegate.Share.MenubarPanelController);
			});
		}

		// A user's click at that point of the view: the pointer moved there, pressed and released.
		internal static void Click (NSView view, CGPoint at)
		{
			var location = view.ConvertPointToView (at, null);
			view.MouseMoved (NSEvent.MouseEvent (NSEventType.MouseMoved, location, 0, 0, 0, null, 0, 0, 0));
			view.Window.PostEvent (NSEvent.MouseEvent (NSEventType.LeftMouseUp, location, 0, 0, 0, null, 0, 1, 0), false);
			view.MouseDown (NSEvent.MouseEvent (NSEventType.LeftMouseDown, location, 0, 0, 0, null, 0, 1, 1));
		}

		// The device's tile in File Transfer's nearby view.
		static TBCollectionItemView Tile (FileTransController files, AirDevice device)
		{
			var collection = ScreenTests.Outlet<NSCollectionView> (files, "collectionView");
			return (TBCollectionItemView)collection.ItemAtIndex (Array.IndexOf (collection.Content, device)).View;
		}

		// A click on the device's tile, over its icon, opens the device's tabs in File Transfer: their panel.
		internal static tbTabPanel OpenTile (FileTransController files, AirDevice device)
		{
			var tile = Tile (files, device);
			var icon = tile.GetSubViewForIdentifier ("icon");
			Click (tile, icon.ConvertPointToView (new CGPoint (icon.Frame.Width / 2, icon.Frame.Height / 2), tile));
			return ScreenTests.Outlet<tbTabPanel> (files, "tabPanel");
		}

		// The panel's row of the device under its Nearby group, -1 when there is none.
		static int NearbyRow (MenubarPanelController panel, AirDevice device)
		{
			var items = ((TBTableViewDataSourceForDevices)ScreenTests.Outlet<NSTableView> (panel, "tbvDevices").DataSource).Items;
			return items.FindIndex (d => d.DeviceID == device.DeviceID && d.TransferFrom == AirTransferFrom.Nearby);
		}

		// Waits for the file, with that text, in the phone's storage/Download.
		static void Landed (string file, string text, string what)
		{
			string landed = Path.Combine (StandIns.PhoneData, "storage", "Download", Path.GetFileName (file));
			Until (() => File.Exists (landed) && File.ReadAllText (landed) == text, what);
		}

		// The phone, found nearby, stands under the panel's Nearby group; a file dropped on that row is offered to
		// the phone as a nearby batch, allowed, and lands in its storage, as does one dropped on its tile in File
		// Transfer. Both show its names. A click on the tile opens the phone's tabs there: dialog, dial and cloud.
		[Fact]
		public void NearbyPhoneTakesFilesDroppedOnItAndOpensItsTabs ()
		{
			WithNearbyPhone ((nearby, files, panel) => {
				Until (() => NearbyRow (panel, nearby) != -1, "the phone under Nearby in the panel");
				// It bears the account's nick name and its own name, as the phone sends them (name and NN).
				var tile = Tile (files, nearby);
				Assert.Equal ("Test User", ((NSTextField)tile.GetSubViewForIdentifier ("name")).StringValue);
				Assert.Equal ("Test Phone", ((NSTextField)tile.GetSubViewForIdentifier ("description")).StringValue);
				var row = ScreenTests.Outlet<NSTableView> (panel, "tbvDevices").GetView (0, NearbyRow (panel, nearby), true);
				Assert.Equal ("Test User", row.Subviews.OfType<NSTextField> ().First (v => v.Identifier == "name").StringValue);
				string file = Path.Combine (Path.GetTempPath (), "nearby-" + Guid.NewGuid ().ToString ("N") + ".txt");
				File.WriteAllText (file, "from nearby");
				Assert.True (PanelJobsTests.Drop (ScreenTests.Outlet<NSTableView> (panel, "tbvDevices"), NearbyRow (panel, nearby), file));
				Landed (file, "from nearby", "the file on the phone");
				File.WriteAllText (file = file.Replace (".txt", "-tile.txt"), "from the tile");
				var board = new NSPasteboard ();
				board.SetStringForType (NSUrl.FromFilename (file).AbsoluteString, "public.file-url");
				board.SetPropertyListForType (NSArray.FromStrings (file), NSPasteboard.NSFilenamesType);
				Assert.True (Tile (files, nearby).GetSubViewForIdentifier ("icon").PerformDragOperation (new NSDraggingInfo { DraggingPasteboard = board }));
				Landed (file, "from the tile", "the tile's file on the phone");
				var tabs = OpenTile (files, nearby).TabItems;
				Assert.Equal (new [] { "dialog", "airdial", "aircloud" }, tabs.Select (t => t.Key));
				Assert.Same (AirDialManager.Shares.GetItem (nearby), tabs [1].Controller);
				Assert.Same (AirCloudManager.Shares.GetItem (nearby).View, tabs [2].View);
			});
		}

		// A phone that stops advertising (its goodbye: ServiceRemoved) leaves the panel's Nearby group and File
		// Transfer's nearby view; advertising again, it comes back.
		[Fact]
		public void PhoneThatStopsAdvertisingLeavesNearby ()
		{
			WithNearbyPhone ((nearby, files, panel) => {
				Until (() => NearbyRow (panel, nearby) != -1, "the phone under Nearby in the panel");
				Assert.Equal ("ok nearby off", StandIns.PhoneCommand ("nearby off"));
				try {
					Until (() => NearbyRow (panel, nearby) == -1 && nearby.DisConnected, "the phone gone from Nearby");
					// Back within 5 s it would be taken for a flapping device and not resolved (TBNetServiceBrowserDelegate).
					Thread.Sleep (6000);
				} finally {
					Assert.Equal ("ok nearby on", StandIns.PhoneCommand ("nearby on"));
				}
				Until (() => NearbyRow (panel, nearby) != -1, "the phone back under Nearby");
			});
		}
	}
}
