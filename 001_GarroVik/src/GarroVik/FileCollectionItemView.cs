/*
 * Provides a file tile view that holds its AirFileNode and keeps pressed, hovered and selected
 * flags, each of which triggers a redraw when set. Selection recolors the "name" text field, and
 * DrawRect paints rounded highlights behind the "icon" and "name" subviews. A double click raises
 * DoubleClick, which FileCollectionView forwards to its own ItemDoubleClick subscribers.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using SeldeVia;

namespace GarroVik
{
	[Register("FileCollectionItemView")]
	public class FileCollectionItemView : NSView
	{

		public event EventHandler Activated;

		public event EventHandler DoubleClick;

		void ReleaseDesignerOutlets()
		{
		}

		public FileCollectionItemView()
		{
		}

		public FileCollectionItemView(IntPtr handle)
			: base(handle)
		{
		}

		private bool _isMouseDowned;
		private bool _isMouseEntered;
		private bool _isSelected;

		public AirFileNode FileNode { get; set; }
		public bool IsMouseDowned
		{
			get
			{
				return _isMouseDowned;
			}
			set
			{
				_isMouseDowned = value;
				NeedsDisplay = true;
			}
		}

		public bool IsMouseEntered
		{
			get
			{
				return _isMouseEntered;
			}
			set
			{
				_isMouseEntered = value;
				NeedsDisplay = true;
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// The equality guard skips the redraw and recoloring when nothing changes, which
				// matters because FileCollectionView sets IsSelected on every item for every drag
				// event.
				if (_isSelected != value)
				{
					_isSelected = value;
					NeedsDisplay = true;

					foreach (var item in this.Subviews)
					{
						if (!item.Identifier.Compare("icon"))
						{
							// Only the subview identified as "name" is recolored, and it is cast
							// to NSTextField; other subviews keep their colors.
							if (item.Identifier.Compare("name"))
							{
								if (_isSelected)
								{
									((NSTextField)item).TextColor = ThemeColor.White;
								}
								else
								{
									((NSTextField)item).TextColor = ThemeColor.BlackTextColor;
								}
							}
						}
					}
				}
			}
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// The base call still runs after a double click, so the press also passes on as a
			// normal mouse down.
			if ((int)theEvent.ClickCount == 2)
			{
				if (DoubleClick != null)
					DoubleClick(this, new EventArgs());
			}
			base.MouseDown(theEvent);
		}


		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				if (IsSelected)
				{

					foreach (var item in this.Subviews)
					{
						// A subview matching neither identifier keeps the empty rect, so its fill
						// draws nothing.
						var rect = CGRect.Empty;
						nfloat radius = 1;
						if (item.Identifier.Compare("icon"))
						{
							ThemeColor.LightGrey.Set();
							// The icon highlight reaches 10 points past the icon on each side, so
							// a 64x64 frame at (20,20) becomes 84x84 at (10,10).
							rect = CGRect.Inflate(item.Frame, 10, 10);
							radius = 4;
						}
						else if (item.Identifier.Compare("name"))
						{
							ThemeColor.BlueColor.Set();
							rect = CGRect.Inflate(item.Frame, 1, 1);
							radius = 2;
						}
						var path = NSBezierPath.FromRoundedRect(rect, radius, radius);
						path.Fill();
						path.Dispose();
					}

				}
			}
			catch (Exception ex)
			{
				// Drawing errors are logged and swallowed, so one bad subview leaves the tile
				// unhighlighted.
				Log.Warning(ex, "TBCollectionItemView.DrawRect");
			}
		}
	}
}
