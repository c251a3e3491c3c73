/*
 * Text view that measures its laid-out text height before and after each assignment to Value and
 * reports both heights through DidHeightChanged. A listener can use the pair to resize a container
 * so it fits the text.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
	public class tbAutosizeTextView: NSTextView
	{
        public EventHandler<NumberOfLinesChangeArgs> DidHeightChanged;

        public tbAutosizeTextView(IntPtr handle)
			: base(handle)
		{
		}

        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                float oldHeight = 0.0f;
                float newHeight = 0.0f;
                // Layout is forced before each measurement; otherwise the used rectangle could
                // reflect stale layout instead of the text actually shown.
                this.LayoutManager.EnsureLayoutForTextContainer(this.TextContainer);
                var oldSize = LayoutManager.GetUsedRectForTextContainer(this.TextContainer);
                oldHeight = (float)oldSize.Height;

                base.Value = value;
                this.LayoutManager.EnsureLayoutForTextContainer(this.TextContainer);
                newHeight = (float)LayoutManager.GetUsedRectForTextContainer(this.TextContainer).Height;

				if (DidHeightChanged != null) {
                    // The event fires on every assignment, even when the two heights are equal, so
                    // listeners should compare oldHeight and newHeight themselves.
                    DidHeightChanged(this, new NumberOfLinesChangeArgs(oldHeight, newHeight));
				}
            }
        }
	}
}
