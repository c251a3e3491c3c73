/*
 * Shows the socket's user devices in a table inside one shared window and starts a mirror for the
 * device the user picks. AirMirrorViewController instances are kept in a list, looked up by device
 * equality, and created only when no match exists. loadDevices refreshes the table from the
 * socket's UserDevices and then closes and drops any mirror whose device is no longer listed.
 * Moving a mirror between windows, or closing it through RemoveAirMirror, raises an event whose
 * sender is the matching mirror (null if none) and whose argument is the device ID.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Collections.Generic;
using System.IO;
using Serilog;

namespace GarroVik
{
	[Register ("AirMirrorManagerController")]
	public class AirMirrorManagerController : NSWindowController
	{
		TBTableViewDataSourceForDevices _dsDevices;
		/// <summary>
		/// Guards the lazy creation of _manager in Manager, so concurrent first calls build only
		/// one controller.
		/// </summary>
		static object _objLocker = new object();
		static AirMirrorManagerController _manager;
		AirSocket _socket = AirSocket.ShareInstance;
		List<AirMirrorViewController> _lstAirMirror;

		[Outlet]
		NSTextField lblSelectDeviceTip { get; set; }

		[Outlet]
		NSTableView tbvDevices { get; set; }

		[Outlet]
		NSView viewTitle { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (viewTitle != null) {
				viewTitle.Dispose ();
				viewTitle = null;
			}

			if (lblSelectDeviceTip != null) {
				lblSelectDeviceTip.Dispose ();
				lblSelectDeviceTip = null;
			}

			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}
		}

		#region Constructors

		// Called when created from unmanaged code
		public AirMirrorManagerController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public AirMirrorManagerController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public AirMirrorManagerController () : base ("AirMirrorManager")
		{
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
			_lstAirMirror = new List<AirMirrorViewController>();
			_dsDevices = new TBTableViewDataSourceForDevices ("AirMirrorManager");
		}
		#endregion

		//strongly typed window accessor
		public new NSWindow Window {
			get {
				return (NSWindow)base.Window;
			}
		}

		/// <summary>
		/// Builds the controller on first access through the parameterless constructor, which loads
		/// the "AirMirrorManager" nib. Later calls return that same instance.
		/// </summary>
		public static AirMirrorManagerController Manager
		{
			get {
				lock (_objLocker) {
					if (_manager == null) {
						_manager = new AirMirrorManagerController ();
					}
				}
				return _manager;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			initControls ();

			this.initControlsImage ();
			this.initControlTitles ();

		}

		private void initControls()
		{
			this.Window.InitialFirstResponder = this.Window.ContentView;
			this.Window.AcceptsMouseMovedEvents = true;
			this.Window.Level = NSWindowLevel.Normal;
			this.Window.HasShadow = true;
			this.Window.MovableByWindowBackground = true;
			this.Window.Title = "AirMirror";
			Window.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable;
			// Inserts the title view into the window frame view, below its first subview, then
			// pins it to the top. For example, a window 400 high with a title view 40 high puts
			// the origin at y = 360.
			Window.ContentView.Superview.AddSubview (this.viewTitle, NSWindowOrderingMode.Below, Window.ContentView.Superview.Subviews [0]);
			viewTitle.SetFrameOrigin (new CGPoint(0, Window.Frame.Height - viewTitle.Frame.Height));
			(this.viewTitle as WhiteView).CornerRadius = 4;
			this.ShouldCascadeWindows = false;
			this.Window.Center ();
			//设置Windows背景
			this.Window.BackgroundColor = ThemeColor.ScreenBackgroundColor;

			(this.viewTitle as WhiteView).BackgroundColor = ThemeColor.Gainsboro;

			//sdk自定义tableviewdelegate
			tbTableViewDelegate _dlgDevices = new tbTableViewDelegate (tbvDevices,new EventHandler<ShouldSelectRowEventArg> (tbvDevices_SelectionDidChange));
			_dlgDevices.GetCoreGetRowView += new GetCoreGetRowViewHandler (tbvDevices_GetCoreGetRowView);
			_dlgDevices.GetTableCellViewForItem += new GetTableCellViewForItemHandler (tbvDevices_GetTableCellViewForItem);
			tbvDevices.Delegate = _dlgDevices;
			tbvDevices.DataSource = _dsDevices;

			// Runs after the delegate and data source are assigned, so ReloadData goes through
			// them.
			loadDevices ();
		}


		private void initControlsImage()
		{
		}

		private void initControlTitles()
		{
			lblSelectDeviceTip.StringValue = ResourcesHelper.GetString ("AirMirror_Select");
		}

		void loadDevices ()
		{
			try
			{
				// The table is refilled only while the socket is valid and the outlet is loaded.
				// Pruning below runs either way, and any exception is logged as a warning and
				// swallowed.
				if (!_socket.Invalid () && tbvDevices != null)
				{
					_dsDevices.TableView = tbvDevices;
					_dsDevices.Items = _socket.UserDevices;
					tbvDevices.ReloadData ();
				}

				removeInvalidAirMirror();
			}
			catch (Exception ex) {
				Log.Warning (ex, "AirMirrorManagerController.loadDevices");
			}
		}

		/// <summary>
		/// Returns the existing mirror for dev if there is one. Otherwise it creates one with title
		/// and adds it to the list, or returns null when createWhenNotExists is false.
		/// </summary>
		public AirMirrorViewController  GetAirMirror(AirDevice dev,string title = "",bool createWhenNotExists = true)
		{
			var airMirror = _lstAirMirror.Find (aa => aa.Device.Equals (dev));
			if(createWhenNotExists && airMirror == null) {
				airMirror = new AirMirrorViewController (dev, title);
				_lstAirMirror.Add (airMirror);
			}
			return airMirror;
		}


		public void StartAirMirror(AirDevice dev)
		{
			GetAirMirror (dev).Start();
		}

		public void RemoveAirMirror(string devId,bool close = true)
		{
			if(_lstAirMirror != null)
			{
				var airMirror = _lstAirMirror.Find(aa => aa.Device.Equals(devId));
				if(airMirror != null)
				{
					if(close)
					{
						// With close set, the mirror's WhenClose(false) runs before it leaves the
						// list.
						airMirror.WhenClose (false);
					}

					_lstAirMirror.Remove (airMirror);
				}

				// WillClose fires even when no mirror matched, and then its sender is null.
				if(WillClose != null)
				{
					this.WillClose (airMirror, devId);
				}
			}
		}

		void removeInvalidAirMirror()
		{
			if (_lstAirMirror != null && !_socket.Invalid ()) {
				// Loops over an array copy because items are removed from _lstAirMirror inside the
				// loop, and removing from a List during its own foreach throws
				// InvalidOperationException.
				var lst = _lstAirMirror.ToArray ();
				foreach (var aitem in lst) {
					var isExist = _socket.UserDevices.Exists (aa => aa.Equals (aitem.Device));
					if (!isExist) {
						aitem.WhenClose (false);
						_lstAirMirror.Remove (aitem);
					}
				}
			}
		}

		public void OnWillMoveToMainWindow(AirDevice dev)
		{
			if(dev != null && this.WillMoveToMainWindow != null)
			{
				WillMoveToMainWindow (_lstAirMirror.Find(aa=>aa.Device.Equals(dev)),dev.DeviceID);
			}
		}
		public void OnDidMoveToNewWindow(AirDevice dev)
		{
			if(dev != null && this.DidMoveToNewWindow != null)
			{
				DidMoveToNewWindow (_lstAirMirror.Find(aa=>aa.Device.Equals(dev)),dev.DeviceID);
			}
		}

		public event EventHandler<string> WillMoveToMainWindow;
		public event EventHandler<string> DidMoveToNewWindow;
		public event EventHandler<string> WillClose;

		NSTableRowView tbvDevices_GetCoreGetRowView (NSTableView tableView, int row)
		{
			// Row views are reused by using the device ID as the identifier. MakeView returns a
			// recycled view or null, and a new TBTableRowView is then tagged with that ID.
			var id = _dsDevices.Items [row].DeviceID;
			var rowView = tableView.MakeView (id, tableView);
			if (rowView == null) {
				rowView = new TBTableRowView {
					Identifier = id,
				};
			}
			return rowView as TBTableRowView;
		}

		NSView tbvDevices_GetTableCellViewForItem (NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			AppKit.NSTableCellView view = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;

			// For the "device" column, the name and a default icon are set first. The icon is then
			// replaced by the cached file named after DeviceID if that file is valid. Otherwise a
			// download job keyed by the device ID is queued.
			var dev = _dsDevices.Items[row];
			if (view != null) {
				switch (tableColumn.Identifier) {
				case "device":
					view.TextField.StringValue = dev.Name;
					view.TextField.TextColor = ThemeColor.BlackTextColor;
					view.ImageView.Image = ResourcesHelper.GetImage("Android_Icon.png");
					var file = Path.Combine (SeldeVia.Folder.DeviceImageCacheFolder,dev.DeviceID);
					if (file.IsValidImageFile ()) {
						view.ImageView.Image = file.ToImage ();
					} else {
						ThreadManager.ShareInstance.Add ("vnc.download.device.image."+dev.DeviceID, () => {
							_socket.DownloadDeviceIcon (dev, (s, e) => {
								// AppKit views must be updated on the main thread, so the
								// downloaded image is applied there, and only if the file is a
								// valid image.
								BeginInvokeOnMainThread (() => {
									if (e.DeviceImageFile.IsValidImageFile ()) {
										view.ImageView.Image = e.DeviceImageFile.ToImage();
									}
								});
							});
						});
					}

					foreach (var item in view.Subviews) {
						switch (item.Identifier) {
						case "arrow":
							((NSImageView)item).Image = ResourcesHelper.GetImage("vnc_arrow_r.png");
							break;
						default:
							break;
						}
					}
					break;
				default:
					break;
				}

				view.Identifier = tableColumn.Identifier;
			}
			return view;

		}

		void tbvDevices_SelectionDidChange (object sender, ShouldSelectRowEventArg e)
		{
			// The table stays disabled while a choice is handled. A selected row starts its mirror
			// and closes the window. Deselecting afterwards lets the same row be chosen again next
			// time.
			tbvDevices.Enabled = false;

			var row = tbvDevices.SelectedRow;
			if (row != -1) {
				this.StartAirMirror (_dsDevices.Items [(int)row]);
				tbvDevices.Enabled = false;
				Close ();
			}
			tbvDevices.DeselectAll (null);
			tbvDevices.Enabled = true;
		}
	}
}
