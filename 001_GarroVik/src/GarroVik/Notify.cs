/*
 * An NSPanel subclass registered as Notify for nib loading. Every constructor calls an empty
 * Initialize, and AwakeFromNib only defers to the base class, so its one change in behaviour is
 * allowing key status.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using SeldeVia;
using CoreGraphics;

namespace GarroVik
{
    [Register ("Notify")]
    public class Notify : NSPanel
    {
        public Notify ()
        {
            Initialize ();
        }

        public Notify (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public Notify (NSCoder coder) : base (coder)
        {
            Initialize ();
        }


        void Initialize ()
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }

        /// <summary>
        /// Returning true lets this panel become the key window.
        /// </summary>
        public override bool CanBecomeKeyWindow {
            get {
                return true;
            }
        }

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
