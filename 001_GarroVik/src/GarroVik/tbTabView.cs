using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A bar of picture tabs laid side by side in equal widths inside EdgeInsets. The selected tab
    /// is the item whose IsSelected is set; a click on another tab selects it alone and raises
    /// SelectedChanged with its index. Files dragged over a tab select it too, except the tab at
    /// IgnoreDragDropIndex. Items with ShowTip set draw a badge.
    /// </summary>
    [Register("tbTabView")]
    public class tbTabView : NSView
    {
        TabViewItem[] _items = new TabViewItem[0];

        public event EventHandler<int> SelectedChanged;

        public tbTabView()
        {
        }

        public tbTabView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbTabView(NSCoder coder) : base(coder)
        {
        }

        public TabViewItem[] Items
        {
            get { return _items; }
            set
            {
                _items = value ?? new TabViewItem[0];
                NeedsDisplay = true;
            }
        }

        public NSEdgeInsets EdgeInsets { get; set; }

        public int IgnoreDragDropIndex { get; set; } = -1;

        /// <summary>
        /// The index of the selected item, or -1 when none is.
        /// </summary>
        public nint SelectedIndex
        {
            get { return Array.FindIndex(Items, a => a != null && a.IsSelected); }
        }

        /// <summary>
        /// Selects the tab at the index alone and raises SelectedChanged, unless it is already the
        /// selected one or the index is out of range.
        /// </summary>
        public void SelectItem(int index)
        {
            if (index < 0 || index >= Items.Length || index == SelectedIndex)
                return;
            for (int i = 0; i < Items.Length; i++)
                Items[i].IsSelected = (i == index);
            NeedsDisplay = true;
            SelectedChanged?.Invoke(this, index);
        }

        CGRect itemRect(int index)
        {
            var width = (Bounds.Width - EdgeInsets.Left - EdgeInsets.Right) / Items.Length;
            return new CGRect(EdgeInsets.Left + width * index, EdgeInsets.Bottom, width, Bounds.Height - EdgeInsets.Top - EdgeInsets.Bottom);
        }

        int indexAt(CGPoint point)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                if (itemRect(i).Contains(point))
                    return i;
            }
            return -1;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            SelectItem(indexAt(ConvertPointFromView(theEvent.LocationInWindow, null)));
        }

        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            return DraggingUpdated(sender);
        }

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            int index = indexAt(ConvertPointFromView(sender.DraggingLocation, null));
            if (index != -1 && index != IgnoreDragDropIndex)
                SelectItem(index);
            return NSDragOperation.None;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                var item = Items[i];
                var image = item.IsSelected && item.ActivateImage != null ? item.ActivateImage : item.Image;
                var rect = itemRect(i);
                if (image != null)
                {
                    var size = image.Size;
                    image.Draw(new CGRect(rect.X + (rect.Width - size.Width) / 2, rect.Y + (rect.Height - size.Height) / 2, size.Width, size.Height).ToInt(), CGRect.Empty, NSCompositingOperation.SourceOver, 1);
                }
                if (item.ShowTip)
                {
                    ThemeColor.Red.SetFill();
                    NSBezierPath.FromRoundedRect(new CGRect(rect.Right - 14, rect.Bottom - 12, 6, 6), 3, 3).Fill();
                }
            }
        }
    }
}
