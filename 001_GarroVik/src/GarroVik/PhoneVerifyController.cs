using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The account verification window. AppDelegate.ShowPhoneVerify runs it modally and makes a
    /// new one once this one has closed.
    /// </summary>
    public partial class PhoneVerifyController : NSWindowController
    {
        /// <summary>
        /// True when the account is verified by email rather than by phone.
        /// </summary>
        private bool _isEmail;

        #region Constructors

        public PhoneVerifyController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public PhoneVerifyController(NSCoder coder) : base(coder)
        {
        }

        public PhoneVerifyController(bool isEmail) : base("PhoneVerify")
        {
            _isEmail = isEmail;
        }

        #endregion

        //strongly typed window accessor
        public new PhoneVerify Window
        {
            get
            {
                return (PhoneVerify)base.Window;
            }
        }

        public bool IsClosedWindow { get; private set; }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Window.WillClose += (sender, e) =>
            {
                IsClosedWindow = true;
            };
        }

        /// <summary>
        /// Ends the modal session that ShowPhoneVerify started, then closes the window.
        /// </summary>
        public void CloseWindow()
        {
            AppDelegate.Share.EndSheet(Window);
            Close();
        }
    }
}
