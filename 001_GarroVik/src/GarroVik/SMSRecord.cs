using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Registers the class under this name, so a XIB can create it; keep the string in step with
    /// the designer.
    /// </summary>
    [Register ("SMSRecord")]
    public class SMSRecord : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public SMSRecord (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public SMSRecord (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        // Shared initialization code
        void Initialize ()
        {
        }

        #endregion

        /// <summary>
        /// Parameterless constructor for creating the panel in code rather than from a XIB.
        /// </summary>
        public SMSRecord()
        {
            Initialize();
        }

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
