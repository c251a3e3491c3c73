/*
 * An AppKit panel exposed to the Objective-C runtime as "Message"; whether built in code, wrapped
 * from a native handle or unarchived from a nib, it runs one shared, currently empty setup hook
 * and always accepts key-window status.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("Message")]
    public class Message : NSPanel
    {
        #region Constructors
        public Message()
        {
            Initialize();
        }

        public Message(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public Message(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib(); ;
        }

        /// <summary>
        /// Returning true lets the panel take keyboard focus even when its window style would
        /// otherwise refuse key status.
        /// </summary>
        public override bool CanBecomeKeyWindow 
        {
            get { return true; }
        }

        #region Private Methods

        private void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }
}
