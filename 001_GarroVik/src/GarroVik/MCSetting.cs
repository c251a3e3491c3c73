/*
 * Defines a window type exposed to the Objective-C runtime as "MCSetting", whose three
 * constructors each run the empty Initialize hook after base construction.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("MCSetting")]
    public class MCSetting : tbNSWindow
    {
        public MCSetting ()
        {
            Initialize ();
        }

        public MCSetting (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        /// <summary>
        /// Exported as initWithCoder: so the native runtime can construct this window when
        /// unarchiving it.
        /// </summary>
        [Export ("initWithCoder:")]
        public MCSetting (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }


        void ReleaseDesignerOutlets ()
        {
        }
    }
}
