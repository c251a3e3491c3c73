/*
 * Defines the panel class registered under the Objective-C name MissedCall, which serves as the
 * missed-call notification window; all three constructors run an empty Initialize.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using SeldeVia;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	[Register("MissedCall")]
    public class MissedCall:NSPanel
    {
		public MissedCall()
		{
            Initialize();
		}
        public MissedCall(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public MissedCall(NSCoder coder) : base(coder)
        {
            Initialize();
        }


        void Initialize()
        {
            
        }
        /// <summary>
        /// Returning true lets the panel take key status so its buttons can respond.
        /// </summary>
        public override bool CanBecomeKeyWindow
		{
			get
			{
				return true;
			}
		}

		void ReleaseDesignerOutlets()
		{
        }
	}
}
