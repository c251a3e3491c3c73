/*
 * Sets up a small, borderless checkbox button cell with its image left of the title, starting
 * unchecked with an object value of 0. Both constructors, one from a native handle and one from a
 * title, run the same Initialize setup.
 */
using System;
using AppKit;
using Foundation;
namespace GarroVik
{
    public class CheckboxHeaderCell : NSButtonCell
    {
        public CheckboxHeaderCell(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        public CheckboxHeaderCell(string title)
        {
            this.Title = title;
            this.Initialize();
        }

        private void Initialize()
        {
            this.SetButtonType(NSButtonType.Switch);
            this.Bordered = false;
            this.ImagePosition = NSCellImagePosition.ImageLeft;
            this.ObjectValue = NSNumber.FromNInt(0);
            this.ControlSize = NSControlSize.Small;
            this.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
        }
    }
}
