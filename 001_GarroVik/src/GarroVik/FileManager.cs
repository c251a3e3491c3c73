/*
 * A view that is created at a fixed 900 by 600 frame, whichever constructor builds it. After
 * AppKit has applied its own autoresizing for a change in the superview's size, it raises
 * ResizeView so the owner can lay out its contents again.
 */
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
    [Register("FileManager")]
    public class FileManager : NSView
    {
        #region 建構函數

        public FileManager()
        {
            Initialize();
        }

        public FileManager(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FileManager(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            Frame = new CGRect(0, 0, 900, 600);
        }

        #endregion

        #region 參數編輯
        
        /// <summary>
        /// A public field rather than an event, so any holder can replace or clear it. The handler
        /// gets this view and EventArgs.Empty.
        /// </summary>
        public EventHandler ResizeView;

        #endregion

        #region 方法編輯

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            base.ResizeWithOldSuperviewSize(oldSize);

            ResizeView?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
