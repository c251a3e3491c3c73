using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The social-network guide window that AppDelegate.SNSGuidController keeps.
    /// </summary>
    public partial class SNSGuidController : NSWindowController
    {
        #region Constructors

        public SNSGuidController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public SNSGuidController(NSCoder coder) : base(coder)
        {
        }

        public SNSGuidController() : base("SNSGuid")
        {
        }

        #endregion

        //strongly typed window accessor
        public new SNSGuid Window
        {
            get
            {
                return (SNSGuid)base.Window;
            }
        }
    }
}
