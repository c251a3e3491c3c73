using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("TBLinkTextView")]
    public class TBLinkTextView : NSTextView
    {
        #region constructors
        public TBLinkTextView() : base() { }
        public TBLinkTextView(IntPtr handle) : base(handle) { }
        #endregion

        public event EventHandler<string> CustomLinkAction;

        public override void MouseDown(NSEvent theEvent)
        {
            if (CustomLinkAction != null)
            {
                // determine character index of mouse click
                NSRange fullRange = new NSRange(0, this.Value.Length);
                var containerOrigin = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                var characterIndex = this.CharacterIndex(containerOrigin);
                // A click past the last character reports an index equal to the length; stepping
                // back one keeps the last attributed run clickable. On empty text this gives -1,
                // which the range check rejects.
                if (characterIndex == this.Value.Length)
                {
                    characterIndex--;	// workaround since for some reason we get a character index

                    // equal to the string length when clicked somewhere in the attributed string
                    // to open an url attribut should be from string length - 1
                }

                // only do something when in(s the fullrange of the attributed string
                if (characterIndex >= fullRange.Location && characterIndex < fullRange.Location + fullRange.Length)
                {
                    NSRange effectiveRange;

                    // handling of link click
                    NSDictionary attributes = this.TextStorage.GetAttributes(characterIndex, out effectiveRange);
                    // Only the "link" attribute is read; a click elsewhere does nothing and is not
                    // passed on.
                    if (attributes != null && effectiveRange.Location != NSRange.NotFound)
                    {
                        NSString link = (attributes.ObjectForKey(new NSString("link")) as NSString);
                        if (link != null)
                        {
                            CustomLinkAction(this, link.ToString());
                        }
                    }
                }
            }
            else
            {
                // Default mouse handling runs only when nobody listens for links.
                base.MouseDown(theEvent);
            }
        }

        /// <summary>
        /// Always an empty range, so text cannot be selected.
        /// </summary>
        public override NSRange SelectionRange(NSRange proposedCharRange, NSSelectionGranularity granularity)
        {
            return new NSRange(0, 0);
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
