/*
 * Draws a horizontal strip of tabs in the header band of an AppKit view and shows the selected
 * tab's content view in the area below it. Tabs live in TabItems. calculateTabItemsRect measures
 * each title and assigns TabRect, VisibleRect, TitleRect and CloseRect, which DrawRect paints from
 * sliced tab images and the mouse handlers hit-test. A click is tracked in MouseDown's own event
 * loop and ends in SelectTabItem or RemoveTabItem, which raise SelectItemClick or CloseTabItem.
 * Adding, removing, renaming or selecting tabs, changing TitleWidth and resizing all recompute the
 * layout.
 */
namespace GarroVik
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using AppKit;
	using Foundation;
	using CoreGraphics;
    using Serilog;

    [Register("tbTabPanel")]
	public class tbTabPanel : NSView
	{
		/// <summary>
		/// Tabs in display order; index 0 is the leftmost tab and the one selected after a focused
		/// tab is removed.
		/// </summary>
		private List<tbTabPanelItem> _tabItems;
		/// <summary>
		/// Content view of the selected tab, kept as a subview filling the area under the header.
		/// </summary>
		private NSView _currentSubView;

		private NSImage _imgClosed;
        private NSImage _imgClosedHover;
        private NSImage _imgCloseDown;
        private NSImage _imgNormal;
        private NSImage _imgSelected;
        /// <summary>
        /// Horizontal offset of the first tab from the view's left edge; it is also subtracted from
        /// the width available to tabs.
        /// </summary>
        private float _titleWidth = 180f;
		public float MinTitleWidth = 175f;

		/// <summary>
		/// Layout metrics in points. The tab images are sliced into a 15-point left corner, a
		/// 65-point middle and a 15-point right corner, which add up to the 95-point minimum tab
		/// width. The selected image also has a 20-point strip used for the baseline. Adjacent tabs
		/// overlap by _itemSplitWidth.
		/// </summary>
		const float _textSplitWidht = 4f;
		const float _lineWidth = 20f;
		const float _cornerWidth = 15f;
		const float _topWidth = 65f;
		const float _tabItemWidth = 95f;
		const float _tabItemHeight = 26f;
		const float _itemSplitWidth = 10f;
		const float _closeButtonWidth = 14f;
		const float _closeButtonHeight = 12f;
		/// <summary>
		/// Cached tracking area over the header band, rebuilt by UpdateTrackingAreas.
		/// </summary>
		private NSTrackingArea _trackingArea;

		void ReleaseDesignerOutlets()
		{
			
		}

		#region event

		public event EventHandler SelectItemClick;
		public event EventHandler CloseTabItem;
		public event EventHandler ViewDidResize;

		#endregion

		#region property

		public List<tbTabPanelItem> TabItems
		{
			get { return _tabItems; }
			set
			{
				// The old selected view is detached before the lists are swapped; a null or empty
				// list skips layout and repaint.
				CurrentSubView = null;
				_tabItems = value;
				if (value != null && value.Count > 0)
				{
					calculateTabItemsRect();
					needsDisplay();
				}
			}
		}

		public NSView CurrentSubView
		{
			get { return _currentSubView; }
			set
			{
				// Assigning the same view is ignored, which is why ResizeSubviewsWithOldSize sets
				// null first to force a resize.
				if (_currentSubView != value)
				{
					if (_currentSubView != null)
						_currentSubView.RemoveFromSuperview();

					if (value != null)
					{
						AddSubview(value);
						// The view spans the full width and the height left under the header band
						// and its 1-point separator, anchored at the origin.
						value.SetFrameSize(new CGSize(Frame.Width, Frame.Height - HeaderHeight - 1));
						value.SetFrameOrigin(new CGPoint(0, 0));
					}

					_currentSubView = value;
				}
			}
		}

		public tbTabPanelItem SelectedItem
		{
			// Returns the first focused tab, or null when none has focus.
			get { return TabItems.Find(aa => aa.IsFocus); }
		}

		public NSColor TextColor { get; set; }
		public NSFont TextFont { get; set; }
		public float HeaderHeight { get; set; }

		#endregion

		#region contructor

		public tbTabPanel()
			: base()
		{
		}

		public tbTabPanel(IntPtr handle)
			: base(handle)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			HeaderHeight = _tabItemHeight;
            // TabItems is still null at this point, so the TitleWidth setter skips layout.
            TitleWidth = MinTitleWidth;
			TextColor = ThemeColor.TabItemTextColor;
			TextFont = ThemeFont.SystemFontRegular;
			TabItems = new List<tbTabPanelItem>();

			// The private image properties also load these lazily, so an image that is still null
			// is loaded again on first use.
			_imgClosed = ResourcesHelper.GetImage("TabItem_Close.png");
			_imgNormal = ResourcesHelper.GetImage("tab_normal.png");
			_imgSelected = ResourcesHelper.GetImage("tab_select.png");
            _imgClosedHover = ResourcesHelper.GetImage("tabitem_close_hover.png");
            _imgCloseDown = ResourcesHelper.GetImage("tabitem_close_down.png");
        }
		#endregion


		#region public method

		private NSTrackingArea TrackingArea
		{
			get {
				if (_trackingArea == null)
				{
					// Covers the header band plus the 1-point separator and reports moves,
					// entering and exiting.
					var trackArea = new CGRect(0, Frame.Height - HeaderHeight - 1, Frame.Width, HeaderHeight + 1);
					_trackingArea = new NSTrackingArea(trackArea, NSTrackingAreaOptions.MouseMoved
				                                                  | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways   // 永远处于激活状态
				                                                 , this, null);
				}
				return _trackingArea;
			}
			set { _trackingArea = value; }
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			// Removing and recreating the area makes it follow the current frame after a resize.
			RemoveTrackingArea(TrackingArea);
			TrackingArea = null;
			AddTrackingArea(TrackingArea);
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			base.MouseMoved(theEvent);

			// Converts window coordinates into this view's coordinates so they can be compared
			// with the stored rects.
			CGPoint pt = ConvertPointFromView(theEvent.LocationInWindow, null);
			foreach (var item in TabItems)
			{
				// Hit tests use VisibleRect, which may have been narrowed, rather than the natural
				// TabRect.
				if (IsMouseInRect(pt, item.VisibleRect))
				{
					item.MouseEnter = true;
					// 鼠标是否在关闭按钮中.
					if (!item.CloseRect.IsEmpty && IsMouseInRect(pt, item.CloseRect))
						item.MouseInCloseButton = true;
					else
						item.MouseInCloseButton = false;

					RemoveAllToolTips();
					// A tooltip with the full title is shown only when the tab was narrowed below
					// its natural width, because the title is then truncated.
					if (item.VisibleRect.Width < item.TabRect.Width)
                        ToolTip = item.Text;
				}
				else
				{
					item.MouseExited();
				}
			}
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			foreach (var item in TabItems)
				item.MouseExited();

			ToolTip = "";
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// Only left-button presses are handled.
			if (theEvent.Type != NSEventType.LeftMouseDown)
				return;

			CGPoint pt = ConvertPointFromView(theEvent.LocationInWindow, null);
			// Marks the tab under the pointer as pressed and records whether the press began on
			// its close button; every other tab loses its pressed flag.
			foreach (tbTabPanelItem item in TabItems)
			{
				if (IsMouseInRect(pt, item.VisibleRect))
				{
					item.MouseDown = true;
					item.MouseDownCloseButton = !item.CloseRect.IsEmpty && IsMouseInRect(pt, item.CloseRect);
					continue;
				}

				item.MouseDown = false;
			}

			bool boolFlag = true;
			// Modal tracking loop that takes mouse events straight from the window until the
			// button is released, so those events do not reach MouseMoved while the button is
			// down.
			while (boolFlag)
			{
				// Leaves the loop if the view has been removed from its window.
				if (Window == null)
					return;

				theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.MouseMoved | NSEventMask.LeftMouseDragged);
				pt = ConvertPointFromView(theEvent.LocationInWindow, null);
				if (theEvent.Type == NSEventType.LeftMouseUp)
				{
					boolFlag = false;
					foreach (tbTabPanelItem item in TabItems)
					{
						// Only a tab that is both hovered and pressed reacts to the release.
						if (item.MouseEnter && item.MouseDown && !Hidden)
						{
							item.MouseDown = false;
							// Closing requires both the press and the release to fall inside the
							// close button. The event is raised before removal, so handlers still
							// find the item in TabItems.
							if (!item.CloseRect.IsEmpty && IsMouseInRect(pt, item.CloseRect)
							    && item.MouseDownCloseButton)
							{
								CloseTabItem?.Invoke(item, EventArgs.Empty);
								RemoveTabItem(item.Key);
								return;
							}

							item.MouseInCloseButton = false;
							item.MouseDownCloseButton = false;
							// Releasing anywhere else on the tab selects it; releasing outside the
							// tab selects nothing.
							if (IsMouseInRect(pt, item.VisibleRect))
							{
								SelectTabItem(item);
								return;
							}

							item.MouseEnter = false;
						}
					}
				}
			}
		}
		#endregion

		#region override

		public override void DrawRect(CGRect dirtyRect)
		{
			//重置顺序
			foreach (tbTabPanelItem item in TabItems.Where(a => !a.IsFocus).Reverse())
				drawTabItem(item);

			foreach (tbTabPanelItem item in TabItems.Where(a => a.IsFocus))
				drawTabItem(item);
		}
        #endregion

        #region private nethod

        protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (TextFont != null)
			{
				TextFont.Dispose();
				TextFont = null;
			}

			if (_imgClosed != null)
			{
				_imgClosed.Dispose();
				_imgClosed = null;
			}

			if (TabItems != null)
			{
				TabItems.Clear();
				// Setting the property to null also detaches the current content view through the
				// TabItems setter.
				TabItems = null;
			}
			
		}

		public float TitleWidth 
		{ 
			 get
			 {
			    return _titleWidth;	
			 }
			 set 
			 {
				// Changing the value moves every tab; layout is skipped while TabItems is null.
				if(_titleWidth != value)
				{
					_titleWidth = value;
					if (TabItems == null)
						return;

					calculateTabItemsRect();
					needsDisplay();
				}
			}
		}

		public void UpdateTabItemText(string key, string newText)
		{
			var tabItem = TabItems.Find(aa => aa.Key.Compare(key));
			if (tabItem != null)
			{
                tabItem.Text = newText;
				// A new title changes the natural width, so every tab is laid out again.
				calculateTabItemsRect();
				needsDisplay();
			}
		}

		public tbTabPanelItem GetTabItem(string key)
		{
			return TabItems.Find(aa => aa.Key.Compare(key));
		}

		public void AddTabItem(string headerText, string key, bool allowClose, NSView subView, bool selected = true, string secondKey = "")
		{
			// An existing key is reused unchanged: its text, view and close setting are not
			// updated, and only selection or a repaint happens.
			var tabItem = TabItems.Find(aa => aa.Key.Compare(key));
			if (tabItem == null)
			{
				tabItem = new tbTabPanelItem()
				{
					Text = headerText,
					Key = key,
					SecondKey = secondKey,
					AllowsClose = allowClose,
					View = subView,
					IsFocus = false,
				};
				// Lets the item ask for a repaint of just its close-button rect.
				tabItem.NeedsDisplay += tabitem_NeedsDisplay;
				TabItems.Add(tabItem);
				calculateTabItemsRect();
			}

			if (selected)
				SelectTabItem(tabItem);
			else
				needsDisplay();
		}

		private void tabitem_NeedsDisplay(object sender, EventArgs e)
		{
				var item = sender as tbTabPanelItem;
				SetNeedsDisplayInRect(item.CloseRect);
		}

		private void needsDisplay()
		{
			// Invalidates only the header band and separator, not the content area.
			var rect = new CGRect(0, Frame.Height - HeaderHeight - 1, Frame.Width, HeaderHeight + 1);
			SetNeedsDisplayInRect(rect);
		}

		public void RemoveTabItem(string key)
		{
			var tabItem = TabItems.Find(a => a.Key.Compare(key));
			if (tabItem != null)
			{
				// Detached so that a removed item no longer triggers repaints.
				tabItem.NeedsDisplay -= tabitem_NeedsDisplay;

				// If the removed tab had focus, the first remaining tab is selected; otherwise the
				// selection stays as it was and only a repaint is queued.
				int selectedIndex = -1;
				if (tabItem.IsFocus)
					selectedIndex = 0;

				if (tabItem.View != null)
					tabItem.View.RemoveFromSuperview();

				// RemoveAll drops every item whose key matches, not just the one found.
				TabItems.RemoveAll(aa => aa.Key.Compare(key));
				calculateTabItemsRect();

				if (selectedIndex != -1 && TabItems.Count > 0)
				{
					var item = TabItems[selectedIndex];
					SelectTabItem(item);
				}
				else
					needsDisplay();
			}
		}

		public void Activate(List<tbTabPanelItem> tabItems)
		{
			// Replacing the list detaches the current view; the last item flagged IsFocus is then
			// reselected, which attaches its view again.
			TabItems = tabItems;
			var lastShowview = TabItems.FindLast(a => a.IsFocus);
			if (lastShowview != null)
				SelectTabItem(lastShowview);
		}

		public void SelectTabItem(int index, bool allowClick = true)
		{
			// Only the upper bound of the index is checked.
			if (index >= TabItems.Count)
				return;

			tbTabPanelItem item = TabItems[index];
			SelectTabItem(item, allowClick);
		}

		public void SelectTabItem(string key, bool allowClick = true)
		{
			tbTabPanelItem item = TabItems.Find(aa => aa.Key.Compare(key));
			if (item != null)
				SelectTabItem(item, allowClick);
		}

		public tbTabPanelItem Item(string key)
		{
			return TabItems.Find(aa => aa.Key.Compare(key));
		}

		public void SelectTabItem(tbTabPanelItem item, bool allowClick = true)
		{
			// Clears every flag first so that exactly one tab ends up focused.
			TabItems.ForEach(aItem => aItem.IsFocus = false);

			item.IsFocus = true;
			if (item.View != null)
			{
				CurrentSubView = item.View;
			}
			else
				Log.Information("item {0} view is null", item.Key);



			// With allowClick false the tab is selected silently, without raising SelectItemClick.
			if (allowClick)
				SelectItemClick?.Invoke(item, EventArgs.Empty);

			// Layout is recomputed because compression keeps the focused tab at its full width.
			calculateTabItemsRect();
			needsDisplay();
		}


		/// <summary>
		/// Text is centred and truncated at the tail when TitleRect is narrower than the title. If
		/// building the attributes fails, the error is logged and the attributes set so far are
		/// returned.
		/// </summary>
		private NSMutableDictionary getTextAttrible()
		{
			NSMutableDictionary attribute = new NSMutableDictionary();
			try
			{
				NSMutableParagraphStyle style = new NSMutableParagraphStyle();
				style.Alignment = NSTextAlignment.Center;
				style.LineBreakMode = NSLineBreakMode.TruncatingTail;

				attribute.SetValueForKey(TextColor, NSStringAttributeKey.ForegroundColor);
				attribute.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
				attribute.SetValueForKey(TextFont, NSStringAttributeKey.Font);
			}
			catch(Exception ex)
			{
				Log.Warning(ex, "getTextAttrible");
			}

			return attribute;
		}

		/// <summary>
		/// Each image getter loads its file on first use and then returns the cached image.
		/// </summary>
		private NSImage selectedImage
		{
			get
			{
				if (_imgSelected == null)
					_imgSelected = ResourcesHelper.GetImage("tab_select.png");

				return _imgSelected;
			}
		}

		private NSImage normalImage
		{
			get
			{
				if (_imgNormal == null)
					_imgNormal = ResourcesHelper.GetImage("tab_normal.png");

				return _imgNormal;
			}
		}

		private NSImage closeHoverImage
		{
			get
			{
				if (_imgClosedHover == null)
					_imgClosedHover = ResourcesHelper.GetImage("tabitem_close_hover.png");

				return _imgClosedHover;
			}
		}

        private NSImage closeDownImage
		{
			get
			{
				if (_imgCloseDown == null)
					_imgCloseDown = ResourcesHelper.GetImage("tabitem_close_down.png");

				return _imgCloseDown;
			}
		}

        private NSImage closeButtonImage
		{
			get
			{
				if (_imgClosed == null)
					_imgClosed = ResourcesHelper.GetImage("TabItem_Close.png");

				return _imgClosed;
			}
		}

        /// <summary>
        /// Draw takes the on-screen target first and the image slice second, so here fromRect holds
        /// the view-space target and destRect the region of the image.
        /// </summary>
        private void drawTabItem(tbTabPanelItem item)
		{
			NSMutableDictionary attribute = getTextAttrible();

			NSString nstring = new NSString(item.Text ?? "");
			CGRect fromRect = CGRect.Empty;

			NSGraphicsContext currentContext = NSGraphicsContext.CurrentContext;

			if (currentContext != null)
			{
				currentContext.SaveGraphicsState();
				currentContext.ImageInterpolation = NSImageInterpolation.Medium;
				currentContext.ShouldAntialias = true;
			}

			CGRect destRect = CGRect.Empty;
			if (item.IsFocus)
			{
				// left draw
				fromRect = new CGRect(0, item.VisibleRect.Y, item.VisibleRect.X, 1);
				destRect = new CGRect(0, 0, _lineWidth, 1);
				// Stretches a 1-point-high baseline strip from the view's left edge to the tab's
				// left edge.
				selectedImage.Draw(fromRect, destRect, NSCompositingOperation.SourceOver, 1);
                

                // The selected image is read as a 20-point baseline strip, then the left corner at
                // 20, the 65-point middle at 35 and the right corner at 100. The middle is
                // stretched to the tab width minus both 15-point corners.
                fromRect = new CGRect(item.VisibleRect.X, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
				destRect = new CGRect(_lineWidth, 0, _cornerWidth, _tabItemHeight);
				selectedImage.Draw(fromRect, destRect, NSCompositingOperation.SourceOver, 1);
                

                fromRect = new CGRect(item.VisibleRect.X + _cornerWidth, item.VisibleRect.Y, item.VisibleRect.Width - 30, _tabItemHeight);
				destRect = new CGRect(35, 0, _topWidth, _tabItemHeight);
				selectedImage.Draw(fromRect, destRect, NSCompositingOperation.SourceOver, 1);

                fromRect = new CGRect(item.VisibleRect.X + item.VisibleRect.Width - _cornerWidth, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
				destRect = new CGRect(35 + _topWidth, 0, _cornerWidth, _tabItemHeight);
				selectedImage.Draw(fromRect, destRect, NSCompositingOperation.SourceOver, 1);

                // right draw
                fromRect = new CGRect(item.VisibleRect.X + item.VisibleRect.Width, item.VisibleRect.Y, Frame.Width - item.VisibleRect.X - item.VisibleRect.Width, 1);
				// Reuses the baseline slice, stretched from the tab's right edge to the view's
				// right edge.
				destRect = new CGRect(0, 0, _lineWidth, 1);
				selectedImage.Draw(fromRect, destRect, NSCompositingOperation.SourceOver, 1);
			}
			else
			{
				// Unfocused tabs use the same three slices, at 0, 15 and 80 in the normal image,
				// and draw no baseline.
				fromRect = new CGRect(item.VisibleRect.X, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
				destRect = new CGRect(0, 0, _cornerWidth, _tabItemHeight);
				normalImage.Draw(fromRect, destRect, NSCompositingOperation.SourceOver, 1);

				fromRect = new CGRect(item.VisibleRect.X + _cornerWidth, item.VisibleRect.Y, item.VisibleRect.Width - 30, _tabItemHeight);
				destRect = new CGRect(15, 0, _topWidth, _tabItemHeight);
				normalImage.Draw(fromRect, destRect, NSCompositingOperation.SourceOver, 1);

				fromRect = new CGRect(item.VisibleRect.X + item.VisibleRect.Width - _cornerWidth, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
				destRect = new CGRect(80, 0, _cornerWidth, _tabItemHeight);
				normalImage.Draw(fromRect, destRect, NSCompositingOperation.SourceOver, 1);
			}

			fromRect = item.TitleRect;
			CGSize size = nstring.StringSize(attribute);
			// Centres the measured text height vertically in TitleRect, one point lower, before
			// ToInt.
			CGRect destTextRect = new CGRect(fromRect.X, fromRect.Y+ (fromRect.Height - size.Height) / 2 + 1, fromRect.Width, size.Height).ToInt();
		    nstring.DrawInRect(destTextRect, attribute);
			nstring.Dispose();

			if (item.AllowsClose)
			{
				if (!item.CloseRect.IsEmpty)
				{
					// While hovered, the close button shows the pressed image if the press began
					// on it and the hover image otherwise. The hover image's size is used as the
					// source rect for both.
					if (item.MouseInCloseButton)
					{
						fromRect = new CGRect(0, 0, closeHoverImage.Size.Width, closeHoverImage.Size.Height);
						if (item.MouseDownCloseButton)
                            closeDownImage.Draw(item.CloseRect, fromRect, NSCompositingOperation.PlusDarker, 1);
                        else
                            closeHoverImage.Draw(item.CloseRect, fromRect, NSCompositingOperation.SourceOver, 1);
                    }
                    else
					{
						fromRect = new CGRect(0, 0, closeButtonImage.Size.Width, closeButtonImage.Size.Height);
						closeButtonImage.Draw(item.CloseRect, fromRect, NSCompositingOperation.SourceOver, 1);
					}
				}
			}

			if (currentContext != null)
				currentContext.RestoreGraphicsState();

			attribute.Dispose();
		}

		/// <summary>
		/// First pass gives each tab its natural width: text width plus 42 (two 4-point gaps, two
		/// corners and one more gap), plus 4 for a close button, and at least 95. For example,
		/// 60-point text with a close button gives 106, with a title 66 wide; CloseRect's right
		/// edge sits 15 points in from the tab's right edge.
		/// </summary>
		private void calculateTabItemsRect()
		{
			if (TabItems == null)
				return;

			NSMutableDictionary textAttribute = getTextAttrible();
			CGRect rect = Frame;

			nfloat currentX = (nfloat)TitleWidth;
			nfloat currentY = rect.Height - HeaderHeight;
			nfloat width = 0;
			nfloat height = 0;

			CGSize closeButtonSize = CGSize.Empty;
			// If the close image is missing or invalid, its size stays empty and every tab is laid
			// out as not closable.
			if (closeButtonImage != null && 
			    closeButtonImage.IsValid)
			    closeButtonSize = closeButtonImage.Size;

			foreach (tbTabPanelItem item in TabItems)
			{
				NSString text = new NSString(item.Text??"");
				width = text.StringSize(textAttribute).Width + (_textSplitWidht * 2) + _cornerWidth + _cornerWidth + _textSplitWidht;
				height = text.StringSize(textAttribute).Height;

				if (item.AllowsClose && !closeButtonSize.IsEmpty)
				{
					width += _textSplitWidht;
					if (width < _tabItemWidth)
						width = _tabItemWidth;

					item.TitleRect = new CGRect(currentX + _textSplitWidht + _cornerWidth, currentY + (HeaderHeight - height) / 2, width - _cornerWidth * 2 - 10, height).ToInt();
					item.CloseRect = new CGRect(currentX + width + 2 - closeButtonSize.Width - _cornerWidth - 2, currentY + (HeaderHeight - closeButtonSize.Height) / 2, closeButtonSize.Width, closeButtonSize.Height).ToInt();
				}
				else
				{
					if (width < _tabItemWidth)
						width = _tabItemWidth;

					item.TitleRect = new CGRect(currentX + _textSplitWidht + _cornerWidth, currentY + (HeaderHeight - height) / 2, width - _cornerWidth - _cornerWidth - _textSplitWidht * 2, height).ToInt();
				}

				item.TabRect = new CGRect(currentX, currentY, width, HeaderHeight).ToInt();
				item.VisibleRect = item.TabRect;

				// Each tab starts 10 points before the previous one ends, so neighbours overlap.
				currentX += width - _itemSplitWidth;
				text.Dispose();
			}

			double tabSumWidth = TabItems.Sum(a => a.TabRect.Width);
			// Space for tabs is the view width minus TitleWidth and a 16-point margin, plus the
			// overlaps, because the summed TabRect widths count those overlaps twice.
			nfloat noFoucsWidth = rect.Width - TitleWidth - 16 + (TabItems.Count - 1) * _itemSplitWidth;
			// Compression runs only when the natural widths do not fit. The focused tab keeps its
			// width, other tabs are capped at an equal share of the rest, and the last tab takes
			// whatever remains. Example: width 600, TitleWidth 180, tabs of 200 (focused), 150 and
			// 150 give 424 available and a share of 112, so the tabs are 200, 112 and 112.
			if (TabItems.Count > 0 && tabSumWidth > noFoucsWidth)
			{
				var focusTab = TabItems.Find(a => a.IsFocus);
				int noFocusCount = TabItems.Count(a => a.IsFocus == false);

				nfloat widthTab = (noFoucsWidth - (focusTab == null ? 0 : focusTab.TabRect.Width)) / noFocusCount;

				currentX = TabItems.First().TabRect.Left;
				for (int i = 0; i < TabItems.Count; i++)
				{
					tbTabPanelItem item = TabItems[i];

					if (i == TabItems.Count - 1)
						width = noFoucsWidth;
					else if (item.IsFocus)
					{
						width = item.TabRect.Width;
					}
					else if (item.TabRect.Width < widthTab)
					{
						width = item.TabRect.Width;
					}
					else
					{
							width = widthTab;
					}

					// Only VisibleRect, TitleRect and CloseRect change here. TabRect keeps the
					// natural width that MouseMoved compares against when deciding on the tooltip.
					item.VisibleRect = new CGRect(currentX, item.TabRect.Top, width, item.TabRect.Height).ToInt();
					if (!item.CloseRect.IsEmpty)
					{
						item.TitleRect = new CGRect(currentX + _textSplitWidht + _cornerWidth, item.TabRect.Top, width - _cornerWidth * 2 - 10, item.TabRect.Height - 2).ToInt();
						item.CloseRect = new CGRect(currentX + width + 2 - item.CloseRect.Width - _cornerWidth - 2, item.CloseRect.Top, item.CloseRect.Width, item.CloseRect.Height).ToInt();
					}
					else
					{
						item.TitleRect = new CGRect(currentX + _textSplitWidht + _cornerWidth, item.TabRect.Top, width - _cornerWidth - _cornerWidth - _textSplitWidht * 2, item.TabRect.Height).ToInt();
					}

					noFoucsWidth -= item.VisibleRect.Width;
					currentX += item.VisibleRect.Width - _itemSplitWidth;
				}
			}

			textAttribute.Dispose();
		}

		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
			base.ResizeSubviewsWithOldSize(oldSize);
			// Lays the tabs out for the new frame, then clears and reassigns CurrentSubView so its
			// setter re-adds the view and resizes it to the new content area before ViewDidResize
			// is raised.
			calculateTabItemsRect();

		    var currentSubView = CurrentSubView;
            CurrentSubView = null;
            CurrentSubView = currentSubView;
            ViewDidResize?.Invoke(this, EventArgs.Empty);
		}

        #endregion
    }

}
