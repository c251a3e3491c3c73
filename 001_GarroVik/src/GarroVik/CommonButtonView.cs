/*
 * Provides a press-and-hold button that raises ButtonActivated on the main thread every 0.2
 * seconds while the mouse is down. MouseDown cancels any earlier worker and starts an NSThread,
 * which schedules a repeating timer on its own run loop. MouseUp cancels that thread, and the
 * timer invalidates itself on its next tick. MouseDownEventArgs carries a mouse event and a
 * MouseDownType.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
    [Register("tbOngoingButton")]
    public class tbOngoingButton : NSButton
    {
        private NSTimer _tmrClick;
        private NSThread _thdAnimate;

        public EventHandler ButtonActivated { get; set; }
        public int ActionCode { get; set; }

        public tbOngoingButton(IntPtr handle) : base(handle)
        {
        }

        public tbOngoingButton()
        { }

        public override void MouseUp(NSEvent theEvent)
        {
            stopAnimate();
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Cancels any leftover worker first, so _thdAnimate only ever tracks the newest
            // thread.
            stopAnimate();
            startAnimate();
        }

        private void startAnimate()
        {
            _thdAnimate = new NSThread(this, new Selector("animateStart"), null);
            _thdAnimate.Start();
        }

        private void stopAnimate()
        {
            if (_tmrClick != null)
            {
                _tmrClick = null;
            }

            if (_thdAnimate != null)
            {
                _thdAnimate.Cancel();
                _thdAnimate = null;
            }
        }

        [Export("animateStart")]
        void animateStart()
        {
            try
            {
                _tmrClick = NSTimer.CreateRepeatingScheduledTimer(0.2, delegate (NSTimer obj)
                {
                    // Stops this timer on its own thread once the thread has been cancelled.
                    if (NSThread.Current.IsCancelled) {
                        obj.Invalidate();
                        return;
                    }

                    // Tell UI thread to do its thing
                    BeginInvokeOnMainThread(delegate {
                        ButtonActivated?.Invoke(this, EventArgs.Empty);
                    });
                });

                // Keeps this thread running its run loop so the timer can fire; once the timer
                // invalidates itself, the loop has nothing left to run and the thread can end.
                NSRunLoop.Current.Run();
            }
            catch (Exception exc)
            {
                Log.Warning(exc.ToString(), "animateStart");
            }
        }
    }

    public class MouseDownEventArgs : EventArgs
    {
        public NSEvent Event { get; set; }
        public MouseDownType MouseDownType { get; set; }
        public MouseDownEventArgs()
        {
        }
    }
}
