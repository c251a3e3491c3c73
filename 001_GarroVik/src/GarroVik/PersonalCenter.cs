using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so a XIB or storyboard can
    /// instantiate it by that name.
    /// </summary>
    [Register ("PersonalCenter")]
    public class PersonalCenter : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public PersonalCenter (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public PersonalCenter (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        // Shared initialization code
        void Initialize ()
        {
        }

        #endregion

        public PersonalCenter()
        {
            Initialize();
        }

        /// <summary>
        /// Forbid miss click
        /// </summary>
        /// <param name="theEvent"></param>
        public override void ScrollWheel (NSEvent theEvent)
        {
        }

        /// <summary>
        /// Public field, so any holder can assign or clear it outright; raised on every subview
        /// resize with empty arguments.
        /// </summary>
        public EventHandler Resize;
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);

            // Raised after the base layout, so handlers see the subviews' new frames; skipped when
            // no handler is attached.
            Resize?.Invoke(this,EventArgs.Empty);
        }

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
