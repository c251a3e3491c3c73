using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class TBWindowDelegate : NSWindowDelegate
    {
        /// <summary>
        /// Gets or sets the height of the title view.
        /// </summary>
        /// <value>The height of the title view.</value>
        public nfloat TitleViewHeight { get; set; }

        /// <summary>
        /// Occurs when did lost focus.
        /// </summary>
        public event EventHandler DidLostFocus;

        /// <summary>
        /// Occurs when window will close.
        /// </summary>
        public event EventHandler WindowWillClose;

        /// <summary>
        /// Occurs when did window move.
        /// </summary>
        public event EventHandler DidWindowMove;

        /// <summary>
        /// Occurs when did become key window.
        /// </summary>
        public event EventHandler DidBecomeKeyWindow;

        /// <summary>
        /// Occurs when did window resize.
        /// </summary>
        public event EventHandler DidWindowResize;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GarroVik.TBWindowDelegate"/> class.
        /// </summary>
        /// <param name="titleViewHeight">Title view height.</param>
        public TBWindowDelegate(nfloat titleViewHeight)
        {
            TitleViewHeight = titleViewHeight;
        }

        /// <summary>
        /// Ons the position sheet.
        /// </summary>
        /// <returns>The position sheet.</returns>
        /// <param name="window">Window.</param>
        /// <param name="sheet">Sheet.</param>
        /// <param name="usingRect">Using rect.</param>
        public override CGRect WillPositionSheet(NSWindow window, NSWindow sheet, CGRect usingRect)
        {
            // The sheet's top edge is set to the window height minus the title view height, so it
            // drops out from under the custom title area.
            usingRect.Y = window.Frame.Height - this.TitleViewHeight;

            return usingRect;
        }

        /// <summary>
        /// Dids the lost focus.
        /// </summary>
        /// <param name="notification">Notification.</param>
        public override void DidResignKey(NSNotification notification)
        {
            // Every handler gets the notification as sender and an empty EventArgs, so nothing
            // about the window is passed along in the args.
            if (DidLostFocus != null)
            {
                DidLostFocus(notification, new EventArgs());
            }
        }

        /// <summary>
        /// Window will close specified notification.
        /// </summary>
        /// <param name="notification">Notification.</param>
        public override void WillClose(NSNotification notification)
        {
            if (WindowWillClose != null)
            {
                WindowWillClose(notification, new EventArgs());
            }
        }

        /// <summary>
        /// Dids the window move.
        /// </summary>
        /// <param name="notification">Notification.</param>
        public override void DidMove(NSNotification notification)
        {
            if (DidWindowMove != null)
            {
                DidWindowMove(notification, new EventArgs());
            }
        }

        /// <summary>
        /// Dids the become key window.
        /// </summary>
        /// <param name="notification">Notification.</param>
        public override void DidBecomeKey(NSNotification notification)
        {
            if (DidBecomeKeyWindow != null)
            {
                DidBecomeKeyWindow(notification, new EventArgs());
            }
        }

        /// <summary>
        /// Did the window resize.
        /// </summary>
        /// <param name="notification">Notification.</param>
        public override void DidResize(NSNotification notification)
        {
            if (DidWindowResize != null)
            {
                DidWindowResize(notification, new EventArgs());
            }
        }
    }
}
