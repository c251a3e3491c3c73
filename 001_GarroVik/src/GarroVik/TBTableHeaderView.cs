/*
 * Turns a table's column headers into clickable sort controls and serves as the style source for
 * TBTableHeaderCell. In AwakeFromNib it sets the height, swaps every column's header cell for a
 * TBTableHeaderCell and adds a tracking area. A press records the column in _currentColumn. The
 * release then flips that cell's SortAscending, updates CurrentSortHeaderCell and tells the table
 * or outline delegate that the column was clicked. Cells read CurrentSortHeaderCell, the colours,
 * the line flags and StringAttributes back while drawing, so changes appear after NeedsDisplay.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	[Register(nameof(TBTableHeaderView))]
	public class TBTableHeaderView : NSTableHeaderView
	{
		NSFont _font;
		NSMutableDictionary _stringAttributes;
		NSView _notificationView;
        /// <summary>
        /// Move between these two flags on exit and re-entry while a press is in progress.
        /// </summary>
        bool _isMouseDown;
        bool _isMouseExit;
        /// <summary>
        /// Null until the delegate has been inspected; see AllowColumnSort.
        /// </summary>
        bool? _allowColumnSort;

        public bool CanDrawHeaderCellFrame { get; set; }
        public bool UseSystemstyle { get; set; }

        protected override void Dispose(bool disposing)
		{
            _stringAttributes?.Dispose();
            _stringAttributes = null;

            _notificationView = null;

            base.Dispose(disposing);
        }

		public NSFont Font
		{
			get 
			{ 
                if (_font == null)
                {
                    _font = ThemeFont.SystemFontOfSize(12);
                }
				return _font; 
			}

			set 
			{ 
				_font = value; 
				// Clearing the cached attributes makes the next read rebuild them with the new
				// font.
				StringAttributes = null;
			}
		}
		public NSMutableDictionary StringAttributes 
		{
			get
			{
				if (_stringAttributes == null)
				{
					_stringAttributes = createDictionary(ThemeColor.BlackTextColor, Font);
				}
				return _stringAttributes;
			}

			set
			{
				_stringAttributes = value;
			}
		}

		public TBTableHeaderCell CurrentSortHeaderCell { get; set; }

        public bool AllowDrawTopLine { get; set; } = true;
		public bool AllowDrawBottomLine { get; set; } = true;

        /// <summary>
        /// Column index recorded by MouseDown, or -1 when the press was not over a column.
        /// </summary>
        nint _currentColumn = -1;
		string _viewName = "";

        public NSColor HeaderCellBackgroundColor = ThemeColor.White;
		public NSColor LineColor { get; set; } = ThemeColor.LightGray;

        /// <summary>
        /// With this constructor CanDrawHeaderCellFrame stays false, so cells draw nothing until it
        /// is set.
        /// </summary>
        public TBTableHeaderView() { }

        public TBTableHeaderView(IntPtr handle) : base(handle)
        {
            UseSystemstyle = false;
            CanDrawHeaderCellFrame = true;
        }

        public string ViewName { get { return _viewName; } }

        public override void AwakeFromNib()
        {
            try
            {
                // The scroll view is reached through the intermediate superview. A top line is
                // drawn only when the scroll view has no border.
                var temp = Superview?.Superview?.ToObject<NSScrollView>();
                if (temp != null)
                {
                    AllowDrawTopLine = temp.BorderType == NSBorderType.NoBorder;
                }
                if(!UseSystemstyle)
                {
                    this.SetFrameSize(new CGSize(Frame.Width, 30));

                    SetTableColumns();
                }
                AddTrackingArea(this); 
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"{nameof(TBTableHeaderView)}.{nameof(AwakeFromNib)}");
            }
        }

        public void SetTableColumns()
        {
            for (int i = 0; i < TableView.TableColumns().Length; i++)
            {
                NSTableColumn column = TableView.TableColumns()[i];
                // Identifier must be copied because cell equality, and therefore sort tracking,
                // compares it.
                TBTableHeaderCell cell = new TBTableHeaderCell
                {
                    StringValue = column.HeaderCell.StringValue,
                    Alignment = column.HeaderCell.Alignment,
                    Identifier = column.Identifier
                };
                column.HeaderCell = cell;
            }
        }

        /// <summary>
        /// Clears every cell's direction. CurrentSortHeaderCell is kept, but its null SortAscending
        /// hides the arrow.
        /// </summary>
        public void ClearSort()
        {
            Console.WriteLine("ClearSort");
            for (int i = 0; i < TableView.TableColumns().Length; i++)
            {
                NSTableColumn column = TableView.TableColumns()[i];
                var cell = column.HeaderCell.ToObject<TBTableHeaderCell>();
                if (cell != null)
                {
                    cell.SortAscending = null;
                }
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // A resize cursor means the press is on a column edge, so the base class handles the
            // resize drag.
            if (NSCursor.CurrentCursor.Equals(NSCursor.ResizeLeftRightCursor) ||
                NSCursor.CurrentCursor.Equals(NSCursor.ResizeLeftCursor) ||
                NSCursor.CurrentCursor.Equals(NSCursor.ResizeRightCursor))
            {
                base.MouseDown(theEvent);
                return;
            }
            _currentColumn = TableView.GetColumn(ConvertPointFromView(theEvent.LocationInWindow, null));
			// A press on a column is kept here without calling base, and the click is resolved in
			// MouseUp.
			if (_currentColumn != -1)
            {
                _isMouseDown = true;
                return;
            }
            base.MouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);

            if (_currentColumn == -1)
                return;
            try
            {
                var currentColumn = TableView.GetColumn(ConvertPointFromView(theEvent.LocationInWindow, null));
                var column = TableView.TableColumns()[_currentColumn];
                var headerCell = column.HeaderCell.ToObject<TBTableHeaderCell>();
                // Released on the pressed column: null or false becomes true and true becomes
                // false, so clicks alternate ascending, descending, ascending. Any other
                // previously sorted cell is reset first.
                if (currentColumn == _currentColumn)
                {
                    if (AllowColumnSort)
                    {
                        if (headerCell != null)
                        {
                            if (CurrentSortHeaderCell != null && !CurrentSortHeaderCell.IsEqual(headerCell))
                            {
                                CurrentSortHeaderCell.SortAscending = null;
                            }
                            headerCell.SortAscending = !(headerCell.SortAscending ?? false);
                            CurrentSortHeaderCell = headerCell;
                        }
                        // Outline views carry their own delegate type, so the click is routed
                        // through the NSOutlineView delegate.
                        if (TableView.IsEqualOrSubclassOf<NSOutlineView>())
                        {
                            var outlineView = TableView.ToObject<NSOutlineView>();
                            outlineView.Delegate?.DidClickTableColumn(outlineView, column);
                        }
                        else
                        {
                            TableView.Delegate?.DidClickTableColumn(TableView, column);
                        }
                    }
                }
                else if (currentColumn == -1 && headerCell != null)
                {
                    if (CurrentSortHeaderCell != null && !CurrentSortHeaderCell.IsEqual(headerCell))
                    {
                        CurrentSortHeaderCell.SortAscending = null;
                    }
                    headerCell.SortAscending = null;
                    CurrentSortHeaderCell = null;
                }
                NeedsDisplay = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"{nameof(TBTableHeaderView)}.{nameof(MouseUp)}");
            }
        }

        /// <summary>
        /// Read lazily from the delegate's AllowsColumnSort when it is FileOutlineViewDelegate or
        /// tbTableViewDelegate; any other delegate type caches false. With no delegate nothing is
        /// cached, so the getter returns false and checks again on the next read.
        /// </summary>
        public bool AllowColumnSort
        {
            get
            {
                if (_allowColumnSort == null)
                {
                    if (TableView.IsEqualOrSubclassOf<NSOutlineView>())
                    {
                        var temp = TableView.ToObject<NSOutlineView>();
                        var del = temp.Delegate;
                        if (del != null)
                        {
                            _allowColumnSort = del.ToObject<FileOutlineViewDelegate>()?.AllowsColumnSort ?? false;
                        }
                    }
                    else
                    {
                        var del = TableView.Delegate;
                        if (del != null)
                        {
                            _allowColumnSort = del.ToObject<tbTableViewDelegate>()?.AllowsColumnSort ?? false;
                        }
                    }
                }
                return _allowColumnSort == true;
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);

            if (_isMouseDown)
            {
                _isMouseDown = false;
                _isMouseExit = true;
            }
        }
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            if (_isMouseExit)
            {
                _isMouseExit = false;
                _isMouseDown = true;
            }
        }

        /// <summary>
        /// The centred paragraph style only affects attribute-driven layout. The cells compute
        /// their own x position and pass this dictionary only for font and colour.
        /// </summary>
        NSMutableDictionary createDictionary(NSColor color, NSFont font)
        {
            NSMutableDictionary tableColumnAttributes = new NSMutableDictionary();

            NSMutableParagraphStyle centerParagraphStyle = new NSMutableParagraphStyle();
            centerParagraphStyle.Alignment = NSTextAlignment.Center;

            tableColumnAttributes.SetValueForKey(color, NSAttributedString.ForegroundColorAttributeName);
            tableColumnAttributes.SetValueForKey(centerParagraphStyle, NSAttributedString.ParagraphStyleAttributeName);
            tableColumnAttributes.SetValueForKey(font, NSAttributedString.FontAttributeName);

            return tableColumnAttributes;
        }

        public void AddTrackingArea(NSView sender)
        {
            // InVisibleRect keeps the area matched to the visible bounds as the view resizes, and
            // ActiveAlways delivers entered and exited events even when the app is inactive.
            NSTrackingArea area = new NSTrackingArea(sender.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, sender, null);
            sender.AddTrackingArea(area);
        }
    }
}
