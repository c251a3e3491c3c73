/*
 * A view that draws its Image centred, turns clicks into left, middle or right events and accepts
 * file drops. Setting CanDragItem switches drag support on. DraggingEntered and DraggingUpdated
 * accept only filename drags and can refuse folders, and PerformDragOperation hands the dropped
 * file URLs to DragFiles. Clicks raise Activated only when CanClick is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using Newtonsoft.Json.Linq;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
	public delegate void ActionViewHandler (object sender, ActionViewEventArgs e);

	[Register("ActionView")]
	public class ActionView:NSView
	{
		public event ActionViewHandler Activated;

		public NSImage Image{ get; set; }

		public bool CanClick{ get; set; }

		public bool IsSelected{ get; set; }

		/// <summary>
		/// Write-only: true registers for filename drags, false unregisters all dragged types.
		/// </summary>
		public bool CanDragItem {
			set {
				if (value) {
					this.RegisterForDraggedTypes (new []{ NSPasteboard.NSFilenamesType.ToString () });
				} else {
					this.UnregisterDraggedTypes ();
				}
			}
		}

		public object Object { get; set; }

		public EventHandler<NSUrl[]> DragFiles;

		/// <summary>
		/// When false, DraggingUpdated refuses a drag whose pasteboard file URL names an existing
		/// directory.
		/// </summary>
		public bool AllowDragDirectory=true;

		public ActionView ()
		{
			
		}

		public ActionView (IntPtr handle) : base (handle)
		{
		}

		public override NSDragOperation DraggingEntered (NSDraggingInfo sender)
		{
			if (Array.IndexOf (sender.DraggingPasteboard.Types, "NSFilenamesPboardType") >= 0)
				return NSDragOperation.Copy;
			else
				return NSDragOperation.None;
			
		}

		public override bool PerformDragOperation (NSDraggingInfo sender)
		{
			var pasterBoard = sender.DraggingPasteboard;
			// Returns true whenever filename data is present, even if no item yields a file URL
			// and DragFiles is not raised.
			if (Array.IndexOf (pasterBoard.Types, "NSFilenamesPboardType") >= 0) {
				var pasterBoardItems = pasterBoard.PasteboardItems;
				var UrlList = new List<NSUrl> ();
				for (int i = 0; i < pasterBoardItems.Length; i++) {
					var url = pasterBoardItems [i].GetStringForType ("public.file-url");
					if (url.IsNotEmpty ()) {
						var tmpurl = new NSUrl (url);
						UrlList.Add (tmpurl);
					}
				}
				if (UrlList.Count > 0 && DragFiles != null)
					DragFiles (this, UrlList.ToArray ());
				UrlList.Clear ();
				UrlList = null;
				return true;
			}
			return false;

		}

		public override NSDragOperation DraggingUpdated (NSDraggingInfo sender)
		{
			var pasterBoard=sender.DraggingPasteboard;
			var isvalid=Array.IndexOf (pasterBoard.Types, "NSFilenamesPboardType") >= 0;
			// Reads the file URL from the pasteboard itself rather than from each item, so only
			// that one path is checked against AllowDragDirectory.
			var url = pasterBoard.GetStringForType ("public.file-url");
			var path = "";
			if (url.IsNotEmpty ()) {
				var tmpurl = new NSUrl (url);
				path = tmpurl.Path;
			}
			if (!AllowDragDirectory&&path.IsNotEmpty ()&&System.IO.Directory.Exists (path)) {
				return NSDragOperation.None;
			}
			if (isvalid) {
				
				return NSDragOperation.Copy;
			} else
				return NSDragOperation.None;

		}

		public override void MouseDown (NSEvent theEvent)
		{
			base.MouseDown (theEvent);
			if (CanClick && Activated != null) {
				ActionViewEventArgs args=new ActionViewEventArgs();
				var location = ConvertPointFromView (theEvent.LocationInWindow, null);
				// Splits the width into thirds in view coordinates. With a width of 300, x up to
				// 100 is Left, 200 or more is Right and anything between is Middle.
				if (location.X <= Frame.Width / 3) {
					args.Orietation = RotationOrietation.Left;
				} else if (location.X >= Frame.Width - Frame.Width / 3) {
					args.Orietation = RotationOrietation.Right;
				} else {
					args.Orietation = RotationOrietation.Middle;
				}
				Activated (this,args);
			}
		}

		bool _hasDrawRect;

		public override void DrawRect (CGRect dirtyRect)
		{
			try {
				// The first draw always runs; later draws are skipped while no part of the view is
				// visible.
				if (VisibleRect ().IsEmpty && _hasDrawRect) {
					Console.WriteLine ("tbSpecialButton VisibleRect is Empty");
					return;
				}
				_hasDrawRect = true;
				using (var a = new NSAutoreleasePool ()) {
					var bounds = this.Bounds;
					if (Image != null) {
						var size = Image.Size;
						var tmpRect = new CGRect (0, 0, size.Width, size.Height);
						// Centres the image: bounds of 100×50 and a 20×20 image give an origin of
						// (40, 15). tmpRect covers the whole source image, so it is drawn
						// unscaled.
						var rect = new CGRect ((bounds.Width - size.Width) / 2, (bounds.Height - size.Height) / 2, size.Width, size.Height).ToInt ();
						Image.Draw (rect, tmpRect, NSCompositingOperation.SourceOver, 1);

					}
				}
			} catch (Exception e) {
				Log.Warning (e.ToString (), "ActionView.DrawRect");
			}
		}

	
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
