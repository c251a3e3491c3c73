/*
 * Menu item view for one device in a popup menu. It draws a hover highlight, a check mark, the
 * device icon, the device name and a tip-count badge. Views built with a device register on
 * EventBus, and tip-count events refresh TipCount from the device counter chosen by PopupMenuType.
 * A click is a MouseDown followed by a MouseUp inside the item; it turns the other menu items off,
 * marks this one on, closes the menu and raises StateChanged. Dispose unregisters from the bus and
 * clears the shared sibling list.
 */
using AppKit;
using CoreGraphics;
using Serilog;
using System;
using Foundation;
using System.Collections.Generic;

namespace GarroVik
{
	public class tbDeviceMenuItemView : NSView
	{
		#region Public events
		/// <summary>
		/// Starts with an empty delegate so the event is never null.
		/// </summary>
		public event EventHandler StateChanged = delegate { };
		#endregion

		#region Private fields
		bool _blnMouseDown;
		NSDictionary _dictBackground = new NSDictionary();
		NSImage _selectedBackgroundImage;
		NSImage _deviceIcon;
		NSMenuItem _menuItem;
		NSImage _checkIcon;
		int _intTipcount;
		AirDevice _device;
		/// <summary>
		/// Hover flag behind IsMouseEntered, whose setter redraws only when the value actually
		/// changes.
		/// </summary>
		bool _MouseEntered;
		NSCellStateValue _state;
		NSTrackingArea _trackingArea;
		NSImage SelectedBackgroundImage = ResourcesHelper.GetImage("tbv-selected-bg.png");
		#endregion

		#region Public properties
		public WinHelper.SelectDevicePopupMenuTypeEnum PopupMenuType { get; set; }

		public AirDevice Device
		{
			get 
			{ 
				return _device; 
			}
			set
			{
				_device = value;
			}
		}

		public bool IsMouseEntered
		{
			get
			{
				return _MouseEntered;
			}
			set
			{
				if (_MouseEntered != value)
				{
					_MouseEntered = value;
					NeedsDisplay = true;
				}
			}
		}

		public int TipCount
		{
			get
			{
				return _intTipcount;
			}
			set
			{
				_intTipcount = value;
			}
		}

		/// <summary>
		/// Sibling views in the same menu; MouseMoved uses it to clear hover on items for other
		/// devices.
		/// </summary>
		public List<tbDeviceMenuItemView> MenuItemViews { get; set; }
		/// <summary>
		/// Raises StateChanged only on a real change. MouseUp sets the menu item's State and raises
		/// the event itself, without going through this property.
		/// </summary>
		public NSCellStateValue State
		{
			get
			{
				return _state;
			}
			set
			{
				if (_state != value)
				{
					_state = value;
					onStateChanged();
				}
			}
		}
		#endregion

		void onStateChanged()
		{
			StateChanged?.Invoke(this, EventArgs.Empty);
		}

		#region Constructors
		public tbDeviceMenuItemView()
		{
			Initialize();
		}
		public tbDeviceMenuItemView(IntPtr handle) : base(handle) 
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public tbDeviceMenuItemView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		/// <summary>
		/// The device, icon, menu item and check icon are set, and the EventBus registration made,
		/// only in this constructor and the one that chains to it.
		/// </summary>
		public tbDeviceMenuItemView(AirDevice device, NSImage deviceIcon, NSMenuItem menuItem)
		{
            _device = device;
            _deviceIcon = deviceIcon;
            _menuItem = menuItem;
            _checkIcon = NSImage_Extension.LocalImage("menu_check.png");
            EventBus.Shares.Register(this);
		}

		public void OnEvent(AirDeviceStatusArgs e)
		{
			// Status events that are not about tip counts are ignored.
			if (e.IsForTipCount)
			{
				tipCountChangesCallback(e);
			}
		}

		void tipCountChangesCallback(AirDeviceStatusArgs e)
		{
			try
			{
				// Popup types other than Call, Notify and SMS leave TipCount unchanged but still
				// redraw.
				switch (PopupMenuType)
				{
					case WinHelper.SelectDevicePopupMenuTypeEnum.Call:
						TipCount = _device.TipCountOfCall;
						break;
					case WinHelper.SelectDevicePopupMenuTypeEnum.Notify:
						TipCount = _device.TipCountOfNotify;
						break;
					case WinHelper.SelectDevicePopupMenuTypeEnum.SMS:
						TipCount = _device.TipCountOfSMS;
						break;
				}
				NeedsDisplay = true;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbDeviceMenuItemView");
			}
		}

		public tbDeviceMenuItemView(AirDevice device, NSImage deviceIcon, NSMenuItem menuItem, int tipCount) : this(device, deviceIcon, menuItem)
		{
            // Initial badge count, used until the first tip-count event arrives.
            _intTipcount = tipCount;
		}
		#endregion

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

		#region Override functions
		/// <summary>
		/// Rebuilds the tracking area the same way as the collection view (remove, clear, re-create
		/// for the current Bounds); any failure is swallowed.
		/// </summary>
		public override void UpdateTrackingAreas()
		{
			try
			{
				base.UpdateTrackingAreas();
				RemoveTrackingArea(TrackingArea);
				TrackingArea = null;
				AddTrackingArea(TrackingArea);
			}
			catch
			{
			}
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

		public override void MouseUp(NSEvent theEvent)
		{
			if (_blnMouseDown)
			{
				_blnMouseDown = false;
				CGRect frame = Frame;
				CGPoint upPoint = theEvent.LocationInWindow;
				// Converts the window point to this row, counting rows from the bottom of the menu
				// and taking every row to be this frame's height, with Tag as the row index.
				// Example: 5 items, Tag 1, height 30 gives y = (5 − 1 − 1) × 30 = 90.
				nfloat y = (_menuItem.Menu.Count - _menuItem.Tag - 1) * frame.Height;
				if (upPoint.X > frame.X && upPoint.X < frame.X + frame.Width && upPoint.Y - y > frame.Y && upPoint.Y - y < frame.Y + frame.Height)
				{
					// Other items are redrawn so their check marks disappear.
					foreach (NSMenuItem item in _menuItem.Menu.ItemArray()) 
					{
						if (item.Tag != _menuItem.Tag)
						{
							item.State = NSCellStateValue.Off;
							item.View.NeedsDisplay = true;
						}
					}
					_menuItem.State = NSCellStateValue.On;
					_menuItem.Menu.CancelTracking();
					NeedsDisplay = true;
					StateChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// Only records the press; selection happens in MouseUp, and the base class is not
			// called.
			_blnMouseDown = true;
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			if (MenuItemViews != null)
			{
				foreach (tbDeviceMenuItemView mItem in MenuItemViews)
				{
					// Compares by Device.Equals, so siblings for the same device keep their hover
					// flag.
					if (!mItem.Device.Equals(_device) && mItem.IsMouseEntered)
					{
						mItem.IsMouseEntered = false;
					}
				}
			}
			IsMouseEntered = true;
			base.MouseMoved(theEvent);
		}

		NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
		{
			NSMutableDictionary dict = new NSMutableDictionary();
			//创建 paragraphStyle
			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = NSTextAlignment.Left;
			paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;

			dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
			dict.SetValueForKey(font, NSStringAttributeKey.Font);
			dict.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
			return dict;
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				CGRect frame = Frame;
				NSColor textColor = ThemeColor.Black;
				// The hover fill is drawn first so the icon and text lie on top of it.
				if (IsMouseEntered)
				{
					ThemeColor.CustomizedMenuItemHoverColor.Set();
					NSBezierPath.FillRect(Bounds);
				}
				if (_device != null)
				{
					NSImage img = _deviceIcon;
					nfloat imgY = 0;
					nfloat imgX = 24;

					nfloat strY = 0;
					nfloat strH = 0;
					nfloat strW = 0;
					nfloat strX = 0;

					nfloat imgW = 0;
					nfloat imgH = 0;
					imgW = img.Size.Width;
					imgH = img.Size.Height;
					// The device icon sits at x 24 and is centered vertically; the check mark is
					// drawn at x 10 to its left.
					CGRect imgToRect = new CGRect(imgX, (frame.Height - imgH) / 2, imgW, imgH).ToInt();
					CGRect imgFromRect = new CGRect(0, 0, img.Size.Width, img.Size.Height);
					img.Draw(imgToRect, imgFromRect, NSCompositingOperation.SourceOver, 1.0f);
					if (_menuItem.State == NSCellStateValue.On && _checkIcon != null && _checkIcon.IsValid)
					{
						CGRect imgCheckedToRect = new CGRect(10, (frame.Height - _checkIcon.Size.Height) / 2, _checkIcon.Size.Width, _checkIcon.Size.Height).ToInt();
						imgFromRect = new CGRect(0, 0, _checkIcon.Size.Width, _checkIcon.Size.Height);
						_checkIcon.Draw(imgCheckedToRect, imgFromRect, NSCompositingOperation.SourceOver, 1.0f);
					}
					strX = imgX + imgW + 10;

					strY = 0;
					strW = 0;
					strH = 0;
					// The name starts 10 points right of the icon and leaves 60 on the right for
					// the badge. Example: frame 240 and icon 24 wide give strX 58 and strW 122.
					strW = frame.Width - strX - 60;
					NSString drawStr = new NSString(_device.Name);
					NSMutableDictionary strAttr = getTextAttrible(textColor, ThemeFont.SystemFontRegular);
					strH = drawStr.StringSize(strAttr).Height;
					strY = (frame.Height - strH) / 2f + 2;//坐标系有问题 纠正
					CGRect strRect = new CGRect(strX, strY, strW, strH).ToInt();
					drawStr.DrawString(strRect, strAttr);
					drawStr.Dispose();
					strAttr.Dispose();
					if (_intTipcount > 0)
					{
						// The badge is placed 32 points in from the right edge and centered
						// vertically.
						NSImage img1 = ImageHelper.GetTipCountImage(_intTipcount);
						if (img1.IsValid)
						{
							imgW = 0;
							imgH = 0;
							imgX = frame.Width - 32;
							imgY = (frame.Height - img1.Size.Height) / 2f;
							imgW = img1.Size.Width;
							imgH = img1.Size.Height;
							CGRect imgToRect1 = new CGRect(imgX, imgY, imgW, imgH).ToInt();
							CGRect imgFromRect1 = new CGRect(0, 0, imgW, imgH);
							img1.Draw(imgToRect1, imgFromRect1, NSCompositingOperation.SourceOver, 1.0f);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		public void Dispose()
		{
			// Unregisters from the bus first, so no further tip-count events arrive while the view
			// is torn down, then clears the sibling list.
			EventBus.Shares.Unregister(this);
			base.Dispose();
            if (MenuItemViews != null)
            {
                MenuItemViews.Clear();
                MenuItemViews = null;
            }
		}
		/// <summary>
		/// Builds the nine-part image from the frame size on the first call and reuses it on later
		/// calls, even if the frame has changed since.
		/// </summary>
		void drawSelectedBackgroundImage()
		{
			CGRect frame = Frame;
			CGRect toRect = CGRect.Empty;
			using (new NSAutoreleasePool())
			{
				if (_selectedBackgroundImage == null)
				{
					NSImage img = SelectedBackgroundImage ?? ResourcesHelper.GetImage("tbv-selected-bg.png");
					_selectedBackgroundImage = img.GetNinePartImage(frame, "5,5,5,5");
				}
				if (_selectedBackgroundImage != null)
				{
					toRect = new CGRect(0, 0, frame.Width, frame.Height);
					_selectedBackgroundImage.Draw(toRect, toRect, NSCompositingOperation.SourceOver, 1.0f, true, _dictBackground);
				}
			}
		}
	}
}
