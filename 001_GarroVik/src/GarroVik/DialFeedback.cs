/*
 * A Cocoa window registered under the native name DialFeedback, built from a native handle or a
 * nib coder, whose awake step defers entirely to tbNSWindow.
 */
using System;
using AppKit;
using AVFoundation;
using Foundation;

namespace GarroVik
{
    [Register ("DialFeedback")]
    public class DialFeedback : tbNSWindow
    {
        public DialFeedback (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public DialFeedback (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
