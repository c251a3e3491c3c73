/*
 * Describes one tab of a tbTabView: its title, optional normal and active images, selection state
 * and a tip flag. Changing the tip flag asks the owning tbTabView to redraw, so an item needs its
 * Parent set for tip changes to show.
 */
using AppKit;

namespace GarroVik
{
    public class TabViewItem
    {
        private bool _showTip;

        /// <summary>
        /// Leaves Parent null, so later ShowTip changes cause no redraw until Parent is assigned.
        /// </summary>
        public TabViewItem()
        {
            this.Title = "";
            this.ShowTip = false;
            this.IsSelected = false;
        }

        public TabViewItem(string title, tbTabView parent)
        {
            this.Title = title;
            this.ShowTip = false;
            this.IsSelected = false;
            this.Parent = parent;
        }

        public TabViewItem(NSImage image, NSImage activateImage, tbTabView parent, string title)
        {
            this.Image = image;
            this.ActivateImage = activateImage;
            this.Parent = parent;
            this.IsSelected = false;
            this.Title = title;
        }

        public NSImage Image { get; set; }

        public NSImage ActivateImage { get; set; }

        public string Title { get; set; }

        public bool IsSelected { get; set; }

        public tbTabView Parent { get; set; }

        public bool ShowTip
        {
            get { return _showTip; }
            set
            {
                // Only a real change marks the parent for redisplay; setting the same value again
                // does nothing.
                if (_showTip != value)
                {
                    _showTip = value;
                    if (Parent != null)
                    {
                        this.Parent.NeedsDisplay = true;
                    }
                }
            }
        }
    }
}
