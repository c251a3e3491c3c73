/*
 * Collection view that lists devices and friends as items, keeps each item view's hover state in
 * step with the pointer, and draws an optional background image against the top of the visible
 * scroll area. NewItemForRepresentedObject is the main path: for each AirDevice it fills the item
 * view and its subviews (matched by Identifier) from the device's state, and hooks them to this
 * view's Activated and DragFiles handlers. Mouse enter and scroll events ask each
 * TBCollectionItemView child to recheck the pointer, and mouse exit clears hover on all of them.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;
using System;

namespace GarroVik
{
	[Register("TBCollectionView")]
	public class TBCollectionView : NSCollectionView
	{
		#region Events
		/// <summary>
		/// A plain delegate field, not an event, so its current value is copied into each icon's
		/// ActionView when an item is built; reassigning it later does not reach items that already
		/// exist.
		/// </summary>
		public EventHandler<NSUrl[]> DragFiles;
		public event EventHandler SelectedDidChanged;
		public event EventHandler Activated;
		#endregion

		#region Fields
		public NSImage BackgroundImage;
		NSTrackingArea _trackingArea;
		#endregion

		#region Properties
		/// <summary>
		/// Built lazily over the current Bounds; setting it to null makes the next read build a
		/// fresh one.
		/// </summary>
		NSTrackingArea TrackingArea
		{
			get
			{
				if (_trackingArea == null)
				{
					_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways, this, null);
				}

				return _trackingArea;
			}
			set
			{
				_trackingArea = value;
			}
		}
		#endregion

		#region Constructors
		public TBCollectionView()
		{

		}

		public TBCollectionView(IntPtr handle) : base(handle)
		{

		}
		#endregion

		#region Override functions
		/// <summary>
		/// Order matters: the old area (sized to the old Bounds) is removed, the field is cleared,
		/// and the getter then builds a new area for the current Bounds. Without the null step the
		/// getter would hand back the old area again.
		/// </summary>
		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			RemoveTrackingArea(TrackingArea);
			TrackingArea = null;
			AddTrackingArea(TrackingArea);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);
			// Raised after the base class has handled the click, so handlers see the selection the
			// base class left.
			SelectedDidChanged?.Invoke(this, EventArgs.Empty);
		}

		public override void ScrollWheel(NSEvent theEvent)
		{
			base.ScrollWheel(theEvent);
			// Scrolling moves content under a pointer that has not moved, so every item view
			// rechecks whether it is still hovered.
			foreach (var view in Subviews)
			{
				if (view.GetType().IsEqualOrSubclassOf<TBCollectionItemView>())
				{
					((TBCollectionItemView)view).CheckMouseInView(theEvent);
				}
			}
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			try
			{
				foreach (var view in Subviews)
				{
					if (view.GetType().IsEqualOrSubclassOf<TBCollectionItemView>())
					{
						((TBCollectionItemView)view).CheckMouseInView(theEvent);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures from item views are logged and swallowed so that base MouseEntered
				// still runs.
				Log.Warning(ex, "TBCollectionView.MouseEntered");
			}
			base.MouseEntered(theEvent);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			foreach (var view in Subviews)
			{
				if (view.GetType().IsEqualOrSubclassOf<TBCollectionItemView>())
				{
					((TBCollectionItemView)view).IsMouseEntered = false;
				}
			}
			base.MouseExited(theEvent);
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);
			var bgImage = BackgroundImage;
			if (bgImage != null)
			{
				// Takes the visible area from the scroll view two superviews up; y places the
				// image against the far edge of that area. Example: visible Y 100, height 400,
				// image 200x120 in a 600-wide view gives a target origin of (200, 380).
				var visibleRect = (Superview.Superview.Animator as NSScrollView).ContentView.DocumentVisibleRect();
				var viewRect = Bounds;
				nfloat y = visibleRect.Y + visibleRect.Height - bgImage.Size.Height;
				CGRect toRect = new CGRect(new CGPoint((viewRect.Width - bgImage.Size.Width) / 2, y).ToInt(), bgImage.Size);
				CGRect fromRect = new CGRect(CGPoint.Empty, bgImage.Size);
				bgImage.Draw(toRect, fromRect, NSCompositingOperation.SourceOver, 1.0f, true, new NSDictionary());
			}
		}

		public override NSCollectionViewItem NewItemForRepresentedObject(NSObject obj)
		{
			// The base class builds the item from its prototype; only AirDevice objects are
			// configured further.
			NSCollectionViewItem result = base.NewItemForRepresentedObject(obj);

			if (result != null && obj.GetType().IsEqualOrSubclassOf<AirDevice>())
			{
				var device = obj as AirDevice;
				var friend = device as AirFriend;
				// True only for an AirFriend whose account type is not Free; other devices stay
				// false.
				bool blnCanTransfer = false;
				if (friend != null)
				{
					blnCanTransfer = friend.AccountType != AirAccountType.Free;
				}
				if (result.View.GetType().IsEqualOrSubclassOf<TBCollectionItemView>())
				{
                    var itemView = result.View as TBCollectionItemView;
                    itemView.Device = device;
                    // Removing before adding keeps a view that is configured twice from holding
                    // two subscriptions and firing Activated twice.
                    itemView.Activated -= Activated;
                    itemView.Activated += Activated;
                    device.CollectionItemView = itemView;
				}
				// Valid devices get no tooltip; invalid ones get the localized text for that
				// resource key.
				result.View.ToolTip = device.IsValid ? string.Empty : ResourcesHelper.GetString("Transfer_Friend_Add_Button");
				foreach (NSView view in result.View.Subviews)
				{
					// Subviews are told apart by Identifier; views with any other identifier are
					// left as the prototype made them.
					switch (view.Identifier)
					{
						case "icon":
							var actionView = view as ActionView;
							var img = ResourcesHelper.GetImage("icon_person_80");
							view.Hidden = !device.IsValid;
							actionView.CanDragItem = device.IsValid;
							// A disconnected device gets a round version of the default image; a
							// readable avatar file replaces this below, and otherwise WinHelper
							// sets the image.
							actionView.Image = device.DisConnected ? ImageHelper.GetRoundImage(img, 40f, null, true) : img;
							actionView.DragFiles = DragFiles;
							actionView.Object = device;
							// Items from friends do not accept dragged directories.
							actionView.AllowDragDirectory = device.TransferFrom != AirTransferFrom.Friend;
							if (device.AvatarFile.IsValidImageFile())
							{
                                actionView.Image = ImageHelper.GetRoundImage(device.AvatarFile.ToImage(false), 40f, ThemeColor.LightGray, device.DisConnected);
							}
                            else
							{
                                WinHelper.GetAvatarToImageView(view, device, null);
							}
							break;
						case "icon_small":
							// Nearby devices show a PC or mobile badge, friends on a paid account
							// show the VIP badge, and all others hide the badge.
							if (device.TransferFrom == AirTransferFrom.Nearby)
							{
								NSImageView iVew = (NSImageView)view;
								var imageName = device.IsPC ? "icon_pc" : "icon_mobile";
								iVew.Image = ResourcesHelper.GetImage(imageName);
								view.Hidden = false;
							}
							else if (device.TransferFrom == AirTransferFrom.Friend && blnCanTransfer)
							{
								((NSImageView)view).Image = ResourcesHelper.GetImage("icon_friend_vip");
								view.Hidden = false;
							}
							else
							{
								view.Hidden = true;
							}
							break;
						case "icon_notify":
							// Shown only for Nearby devices with a positive count; in every other
							// case the current image is disposed.
							view.Hidden = device.TransferFrom != AirTransferFrom.Nearby || device.TipCountOfFileTransfer <= 0;
							if (device.TransferFrom == AirTransferFrom.Nearby && device.TipCountOfFileTransfer > 0)
							{
								((NSImageView)view).Image = ImageHelper.GetTipCountImage(device.TipCountOfFileTransfer);
							}
							else
							{
								((NSImageView)view).Image.DisposeEx();
							}
							break;
						case "name":
							view.Hidden = !device.IsValid;
							(view as tbTextField).Object = obj;
							((tbTextField)view).StringValue = device.DisplayName;
							(view as tbTextField).Activated -= Activated;
							(view as tbTextField).Activated += Activated;
							break;
						case "description":
							((NSTextField)view).TextColor = ThemeColor.Gray;
							// Nearby devices always show their description and friends show it
							// only while verifying. For other sources neither visibility nor text
							// is set here.
							if (device.TransferFrom == AirTransferFrom.Nearby)
							{
								view.Hidden = false;
								((NSTextField)view).StringValue = device.DisplayDescription;
							}
							else if (device.TransferFrom == AirTransferFrom.Friend)
							{
								view.Hidden = !device.IsVerifying;
								if (device.IsVerifying)
								{
									((NSTextField)view).StringValue = "Transfer_Friend_Verifying".LocalString();
								}
							}
							break;
						case "action_delete":
							// Hidden in every case. Friends still get button images, the object
							// and the Activated hook, so showing the view later is enough to make
							// it work.
							view.Hidden = true;
							if (device.TransferFrom == AirTransferFrom.Friend)
							{
								((tbIView)view).IsButton = true;
								((tbIView)view).Object = obj;
								((tbIView)view).NormalImage = ResourcesHelper.GetImage("deleteitem-unselected");
								((tbIView)view).SelectedImage = ResourcesHelper.GetImage("deleteitem-selected");
								(view as tbIView).Activated -= Activated;
								(view as tbIView).Activated += Activated;
							}
							break;
					}
				}
			}
			return result;
		}
		#endregion
	}
}
