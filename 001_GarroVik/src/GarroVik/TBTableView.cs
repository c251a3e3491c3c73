/*
 * Extends a Cocoa table view with row hover tracking, selection reset and hooks that let outside
 * code react to clicks, scrolling, reloads and drags. Mouse moves, enters and exits feed the
 * HoverRow setter. That setter calls setRowViewHidden to hide the hover subviews of the row being
 * left and then show those of the row being entered, where hover subviews are those whose
 * identifiers appear in HoverIdentifiers. setRowViewHidden reads the table Identifier and casts
 * DataSource to the matching data source type to skip rows by item state, and OnRowViewHidden can
 * override each visibility decision. The ReloadData override clears the hover row before reloading
 * and rebuilds the tracking area afterwards. Most public hooks are plain delegate fields that stay
 * null until a caller assigns them.
 */
using System;
using System.Collections.Generic;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register("TBTableView")]
	public class TBTableView: NSTableView
	{    
		/// <summary>
		/// Queried by MouseDown with the clicked row; when it returns true, a click on the already
		/// selected row does not raise ShouldSelectRowEvent.
		/// </summary>
		public IsGroupItemHandler IsGroupItem;
        public IsHiddenItemHandler IsHiddenItem;

        /// <summary>
        /// Raised through onLoadNewData when AdjustScroll finds the visible rect at the very bottom
        /// of the table.
        /// </summary>
        public EventHandler LoadNewData;

        /// <summary>
        /// Called on every mouse down, before base handling, with the row and column under the
        /// pointer; either may be -1 when the click lands outside all rows or columns.
        /// </summary>
        public Action<NSTableView,int,int> ShouldClick;
        public EventHandler<ShouldSelectRowEventArg> ShouldSelectRowEvent;
        public EventHandler DataSourceChanged;

        /// <summary>
        /// Raised by the parameterless Reset for each cell content view that is not a tbILabel,
        /// with that view as the sender.
        /// </summary>
        public EventHandler OnResetSubView;

        /// <summary>
        /// Lets a handler replace the hidden flag that setRowViewHidden computed for one identified
        /// subview; the Hidden value left in the arg is what gets applied.
        /// </summary>
        public EventHandler<RowViewHiddenEventArg> OnRowViewHidden;

        public event DraggingUpdatedEventHandler OnDraggingUpdated;
        public event PerformDragOperationEventHandler OnPerformDragOperation;

        public event EventHandler AfterReloadData;

        public bool AllowsDrawBackground {get;set;}
        public bool AllowsHover {get;set;}
        /// <summary>
        /// While true, the HoverRow setter ignores every assignment, freezing the current hover row
        /// and its subview visibility.
        /// </summary>
        public bool HoverLock{ get ; set ; }

        public event EventHandler<ShouldSelectRowEventArg> HoverEvent;

        NSTrackingArea _trackingArea;
        /// <summary>
        /// -1 means no row is hovered; the HoverRow setter compares against this value so it acts
        /// only on a change.
        /// </summary>
        nint _hoverRow = -1;
        Dictionary<string,TableRowMouseHoverEnum> _dictHoverIdentifiers;
        /// <summary>
        /// Forwards the row to the delegate as a tbTableViewDelegate; any exception from the call
        /// is swallowed.
        /// </summary>
        public void OnSelectRow (nint row)
        {
            try{
                if(Delegate != null){
                    (Delegate as tbTableViewDelegate).OnSelectRow (row);
                }


            }catch{ 
            }
        }
		/// <summary>
		/// Clears the selection and the selected look of every loaded row. DeselectAll has no
		/// effect while empty selection is disallowed, so the flag is switched on just for that
		/// call and then turned back off.
		/// </summary>
		public void Reset ()
		{ 
            try{
                this.AllowsEmptySelection = true;
                DeselectAll (null);
                this.AllowsEmptySelection = false;

                for (int i = 0; i < RowCount; i++) {
                    // Passing false returns only row views that already exist, so rows that were
                    // never loaded are skipped rather than built.
                    var rowView = GetRowView (i, false);
                    if (rowView == null) {
                        continue;
                    }
                    foreach (var view in rowView.Subviews) {
                        foreach (var contentView in view.Subviews) {
                            var myClass = contentView.GetType ().ToString ();
                            // This compares the exact runtime type name, so a subclass of tbILabel
                            // goes to the else branch and is handed to OnResetSubView.
                            if (myClass == "GarroVik.tbILabel") {
                                (contentView as tbILabel).IsSelected = false;
                            }else{
                                OnResetSubView?.Invoke(contentView,EventArgs.Empty);
                            }
                        }
                    }
                }
            }catch(Exception ex ){
                Log.Warning (ex, "TBTableView.Reset");
            }
		}
        /// <summary>
        /// Hides the base property so every assignment made through this type raises
        /// DataSourceChanged; Reload(dataSource) writes base.DataSource directly and does not raise
        /// it.
        /// </summary>
        public new INSTableViewDataSource DataSource { 
            get{
                return base.DataSource;
            }
            set{
                base.DataSource = value;
                DataSourceChanged?.Invoke(this,EventArgs.Empty);
            }
        }
		/// <summary>
		/// Clears the selected look of tbILabel views in one loaded row only; unlike Reset() it
		/// keeps the selection and never raises OnResetSubView. A row of -1 or at or past RowCount
		/// returns at once.
		/// </summary>
		public void Reset (nint row)
		{  
            try{ 
                if (row == -1) {
                    return;
                }
                if (row >= RowCount) {
                    return;
                }
                var rowView = GetRowView (row, false);
                if (rowView == null) {
                    return;
                }
                foreach (var view in rowView.Subviews) {
                    foreach (var contentView in view.Subviews) {
                        var myClass = contentView.GetType ().ToString ();
                        if (myClass == "GarroVik.tbILabel") {
                            (contentView as tbILabel).IsSelected = false;
                        }
                    }
                }
            }catch(Exception ex ){
                Log.Warning (ex, "TBTableView.Reset");
            }
		}

        /// <summary>
        /// Maps cell subview identifiers to their hover mode; setRowViewHidden touches only
        /// subviews whose identifier is a key here. The getter creates an empty map on first read,
        /// so it never returns null.
        /// </summary>
        public Dictionary<string,TableRowMouseHoverEnum> HoverIdentifiers { 
            get{ 
                if (_dictHoverIdentifiers == null) {
                    _dictHoverIdentifiers = new Dictionary<string, TableRowMouseHoverEnum> ();
                }
                return _dictHoverIdentifiers;
            }
            set{ 
                _dictHoverIdentifiers = value;
            }
        }

        public TBTableRowView HoverRowView {
            get;
            set;
        }
         
        /// <summary>
        /// Lazily builds a tracking area over the current Bounds. UpdateTrackingAreas nulls the
        /// field so that the next read covers the new size.
        /// </summary>
        NSTrackingArea TrackingArea {
            get{ 
                if (_trackingArea == null) {
                    _trackingArea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);
                }
                return _trackingArea;
            }
            set{ 
                _trackingArea = value;
            }
        }

		public TBTableView ()
		{
		}

		public TBTableView(IntPtr handle) : base (handle)
		{
		}

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
            BackgroundColor = ThemeColor.BackgroundColor;
        }

        /// <summary>
        /// The old area is removed before the field is cleared, then reading the property creates a
        /// fresh area sized to the current Bounds. Any error is swallowed.
        /// </summary>
        public override void UpdateTrackingAreas ()
        {
            try{
                base.UpdateTrackingAreas ();
                RemoveTrackingArea (TrackingArea);

                TrackingArea = null;
                AddTrackingArea (TrackingArea);
            }catch{
            }

        }

        /// <summary>
        /// When AllowsDrawBackground is set, fills the dirty rect with the theme colour and skips
        /// base drawing entirely.
        /// </summary>
        public override void DrawRect (CGRect dirtyRect)
        {
            if (AllowsDrawBackground) {
                ThemeColor.TableViewBackgroundColor.Set ();
                NSBezierPath.FillRect (dirtyRect);
                return;
            }
            base.DrawRect (dirtyRect);
        }

        public override CGRect AdjustScroll (CGRect newVisible)
        {
            // The ratio is 1 only when the new top equals the content height minus the visible
            // height, meaning the view is scrolled to the bottom. For example, with Bounds height
            // 1000 and visible height 400 it fires at Y 600. Any other nonzero offset clears hover
            // from all rows except the one under the pointer.
            if (newVisible.Y/(Bounds.Height-newVisible.Height) == 1) {
                onLoadNewData ();
            } else if(newVisible.Y != 0){
                setAllRowViewHidden ();
            }
            return base.AdjustScroll (newVisible);
        }

        void onLoadNewData ()
        {
            LoadNewData?.Invoke (this, EventArgs.Empty);
        }

        /// <summary>
        /// A click on the already selected row, when that row is not a group item, is reported
        /// through ShouldSelectRowEvent with the row as both previous and new. The event then
        /// always reaches base handling.
        /// </summary>
        public override void MouseDown (NSEvent theEvent)
        {
            // The window location is converted to table coordinates; GetRow and GetColumn return
            // -1 for points outside any row or column.
            nint row = GetRow (ConvertPointFromView(theEvent.LocationInWindow,null));
            nint col = GetColumn (ConvertPointFromView(theEvent.LocationInWindow,null));

            ShouldClick?.Invoke (this, (int)row, (int)col);

            nint preSelectRow = SelectedRow;
            bool isGroupItem = false;
            if (row != -1) {
                if (IsGroupItem != null) {
                    isGroupItem = IsGroupItem (this, (int)row);
                }

                if (!isGroupItem && row == preSelectRow) {
                    ShouldSelectRowEvent?.Invoke (this, new ShouldSelectRowEventArg(null,preSelectRow ,row));
                }
            }
			base.MouseDown (theEvent);
        }

        public override void MouseUp (NSEvent theEvent)
        {
            base.MouseUp (theEvent);
        }

        public override void MouseMoved (NSEvent theEvent)
        {
            // Each pointer event recomputes the row under the pointer; the HoverRow setter does
            // nothing when the row is unchanged.
            HoverRow = getMouseRow (theEvent);
            base.MouseMoved (theEvent);
        }

        public override void MouseEntered (NSEvent theEvent)
        {
            HoverRow = getMouseRow (theEvent);
            base.MouseEntered (theEvent);
        }

        public override void MouseExited (NSEvent theEvent)
        {
            // HoverRow is set from the exit location, which clears hover when that point lies in
            // no row.
            HoverRow = getMouseRow (theEvent);
            base.MouseExited (theEvent);
        }

        /// <summary>
        /// Returns -1 for an empty table, a null event or any conversion error, and the hover logic
        /// treats -1 as no row.
        /// </summary>
        nint getMouseRow(NSEvent theEvent)
        {
            nint row = -1;
            try
            { 
                if(RowCount != 0 && theEvent != null){
                    row = GetRow (ConvertPointFromView(theEvent.LocationInWindow,null));
                } 
            }
            catch(Exception ex )
            {
                Log.Warning (ex, "TBTableView.getRow");
            } 
            return row;
        }

        /// <summary>
        /// Calls the base ReloadData directly, so unlike the override it neither clears HoverRow
        /// nor rebuilds the tracking area; it then raises AfterReloadData.
        /// </summary>
        public void Reload ()
        {
            base.ReloadData ();
            AfterReloadData?.Invoke (this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets base.DataSource, which bypasses the DataSourceChanged hook, and then reloads.
        /// </summary>
        public void Reload (INSTableViewDataSource dataSource)
        {
            base.DataSource = dataSource;
            Reload ();
        }

		/// <summary>
		/// On a real change, hides the hover subviews of the old row, shows those of the new one,
		/// and raises HoverEvent with the old and new rows when AllowsHover is set; only then does
		/// it store the new value. For example, moving from row 2 to row 5 calls
		/// setRowViewHidden(2,true) then (5,false), while moving to -1 only hides row 2.
		/// </summary>
		public nint HoverRow {
			set { 
				if (HoverLock) {
					return;
				}
				if (value != _hoverRow) {
					setRowViewHidden ((int)_hoverRow,true);
					if (value != -1) {
						setRowViewHidden ((int)value,false);
					}

                    if(AllowsHover && HoverEvent != null)
                    {
                        HoverEvent.Invoke(this,new ShouldSelectRowEventArg(_hoverRow,value));
                    }
					_hoverRow = value;
				}
			}
			get{ return _hoverRow; }
		}

        /// <summary>
        /// Only key codes 125 and 126 are passed to base handling; every other key press stops
        /// here.
        /// </summary>
        public override void KeyDown (NSEvent theEvent)
        {
            if (theEvent.KeyCode == 125 || theEvent.KeyCode == 126) {
                base.KeyDown (theEvent);
            }
        }
        public override void ScrollWheel (NSEvent theEvent)
        {
            base.ScrollWheel (theEvent);
        }

        /// <summary>
        /// Hides hover subviews on every row except the one under the pointer for the window's
        /// current event, then makes that row the hover row. Without a window there is no current
        /// event, so it returns early.
        /// </summary>
        void setAllRowViewHidden()
        { 
            try{
                if (Window == null) {
                    return;
                }

                nint mouseRow = getMouseRow (Window.CurrentEvent ());

                for (int r = 0; r < this.RowCount; r++) {
                    if(mouseRow != r){
                        setRowViewHidden (r,true);
                    }
                }
                HoverRow = mouseRow;
            }catch(Exception ex){
                Log.Warning (ex.ToString (),"setAllRowViewHidden");
            }
        }

        /// <summary>
        /// Hides the previous row and shows the new one, skipping either side that is -1.
        /// </summary>
        void setRowViewHidden(int preRow,int row)
        {
            if (preRow != -1) {
                setRowViewHidden (preRow, true);
            }
            if (row != -1) {
                setRowViewHidden (row, false);
            }
        }

        /// <summary>
        /// Shows or hides each identified subview of one loaded row. Custom rows are left alone,
        /// and with AllowsHover the row view's IsHovered follows the flag. Identifier-specific
        /// checks can then skip the whole row or single subviews before each subview's mode decides
        /// its final state.
        /// </summary>
        void setRowViewHidden(int row,bool hidden)
        {
            if (row == -1) { 
                return;
            }
            if (row > this.RowCount - 1) {
                return;
            }

            if (this.HoverIdentifiers == null) {
                return;
            }

            try
            {
                var rowView = GetRowView (row, false) as TBTableRowView;
                if (rowView == null) {
                    return;
                }  
                if (rowView.IsCustomRow) {
                    return;
                } 
                if (AllowsHover) {
                    rowView.IsHovered = !hidden;
                } 

                bool isMessageUnReadCountEmpty = false;
                bool isOwnerItem = false;
                AirDevice airDevice = null;
                // Each Identifier branch casts DataSource to its matching type and indexes that
                // type's items by row, returning early for rows whose subviews must keep their
                // state.
                if (Identifier != null) {
                    if (Identifier.Compare ("smscontact")) {
                        var item = this.DataSource as TBTableViewDataSourceForSMSContact;
                        if (row < (item).Items.Count) {
                            var sender = (item).Items [row];
                            if (sender.IsGroupItem) {
                                return;
                            }
                            if (sender.IsDeleting) {
                                return;
                            }

                            // True when the sender has one or more unread messages; in that case
                            // the time subview is skipped below and keeps its current visibility.
                            isMessageUnReadCountEmpty = sender.UnReadMessageCount > 0;
                        }
                    }
                    if (Identifier.Compare ("device") || Identifier.Compare ("friend")) {
                        var item = this.DataSource as TBTableViewDataSourceForDevices;
                        if (row < item.Count) {
                            airDevice = (item).Items[row];
                            if (!airDevice.IsValid) {
                                return;
                            }
                            // Devices with no transfer source, and friends that are being deleted,
                            // keep their current subview state.
                            if (airDevice.TransferFrom == AirTransferFrom.None) {
                                return;
                            }
                            if (airDevice.TransferFrom == AirTransferFrom.Friend && ((AirFriend)airDevice).IsDeleting) {
                                return;
                            }
                        }
                    }
                    if (Identifier.Compare ("nearby")) {
                        var item = this.DataSource as TBTableViewDataSourceForDevices;
                        if (row < item.Count) {
                            var device = (item).Items [row];
                            // An item counts as the owner's when its Mail is empty or equals the
                            // signed-in user's account; owner rows skip the action subviews below.
                            if(device.Mail.IsEmpty()){
                                isOwnerItem = true;
                            }
                            if (AirSocket.Shares.User != null && !isOwnerItem) {
                                isOwnerItem = device.Mail.Compare (AirSocket.Shares.User.Account);
                            }
                        }
                    }
                }


                foreach (var row_view in rowView.Subviews) {
                    if(row_view == null) continue;
                    foreach(var view in row_view.Subviews){
                        var identifier = view.Identifier;
                        if(identifier != null && HoverIdentifiers.ContainsKey (identifier)){
                            var mode = HoverIdentifiers [identifier];

                            //舊訊息介面將"發送時間"藏起來
                            if(isMessageUnReadCountEmpty && identifier.Compare("time")){
                                continue;
                            }
                            //我的裝置不顯示：加入(macOS 邀請成為好友)、更多(其他裝置)
                            if(isOwnerItem && (identifier.Compare("action_add") || identifier.Compare("action"))){
                                continue;
                            }
                            // The mode turns the requested state into the final one: MustHide and
                            // MustShow fix it, Hide inverts it, and any other mode follows it. For
                            // example, leaving a row (hidden true) makes Hide-mode views visible
                            // and all others hidden.
                            var isHide = hidden;
                            if(mode == TableRowMouseHoverEnum.MustHide){
                                isHide = true;
                            }else if(mode == TableRowMouseHoverEnum.MustShow){
                                isHide = false;
                            }else if(mode == TableRowMouseHoverEnum.Hide){
                                isHide = !hidden;
                            }

                            // The handler receives the computed state, the identifier, whether the
                            // row is being entered, the mode and the row, and its Hidden value is
                            // the one applied.
                            if(OnRowViewHidden != null){
                                var arg = new RowViewHiddenEventArg (isHide, identifier, !hidden, mode,row);
                                OnRowViewHidden.Invoke (this, arg);
                                isHide = arg.Hidden;
                            }

                            view.Hidden = isHide;
                        }
                    }
                }
            }catch(Exception ex){
                Log.Warning (ex, "TBTableView.SetRowViewHidden");
            }
        }
        /// <summary>
        /// Reload the specified row.
        /// </summary>
        /// <param name="row">Row.</param>
        public void ReloadRowData (nint row)
        {
            // Reloads column 0 of that row only. If the row is the hovered one, it then reapplies
            // the shown hover state so the reloaded cells match.
            try{
                if (row != -1) {
                    ReloadData (NSIndexSet.FromNSRange (new NSRange(row, 1)), NSIndexSet.FromNSRange (new NSRange (0, 1)));

                    if (row == this.HoverRow) {
                        setRowViewHidden ((int)row, false);
                    }
                }
            }catch(Exception ex){
                Log.Warning (ex, "ReloadRowData");
            }
        }

        /// <summary>
        /// Permits an empty selection for the duration of the reload, then restores the
        /// restriction.
        /// </summary>
        public void ReloadAllRow ()
        {
            AllowsEmptySelection = true;
            ReloadData ();
            AllowsEmptySelection = false;
        }

		public override void ReloadData ()
		{
			// Clearing hover first hides the old row's subviews while its views still exist; the
			// tracking area is rebuilt once the reload finishes.
			HoverRow = -1;
			base.ReloadData ();
			UpdateTrackingAreas ();
		}

        #region 檔案拉曳，實驗中

        /// <summary>
        /// Defers to OnDraggingUpdated when any handler is attached; with several handlers, the
        /// last handler's result is the one returned.
        /// </summary>
        public override NSDragOperation DraggingUpdated (NSDraggingInfo sender)
        {
            if (OnDraggingUpdated != null) {
                return OnDraggingUpdated (this, sender);
            }
            return base.DraggingUpdated (sender);
        }

        public override bool PerformDragOperation (NSDraggingInfo sender)
        {
            if (OnPerformDragOperation != null) {
                return OnPerformDragOperation (this, sender);
            }
            return base.PerformDragOperation (sender);
        }
        #endregion

        protected void ReleaseDesignerOutlets ()
		{ 
		}
	}
}
