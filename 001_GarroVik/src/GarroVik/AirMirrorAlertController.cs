/*
 * Drives the alert window loaded from the AirMirrorAlert nib. Once the outlets are connected, it
 * fills in the localized title and two step texts, styles the buttons and step markers, and routes
 * both button clicks to a single Action callback. The close button reports code 1 and the
 * how-to-open link reports code 0, so one handler, given to the constructor or attached later, can
 * tell them apart.
 */
using System;
using ObjCRuntime;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("AirMirrorAlertController")]
    public partial class AirMirrorAlertController : NSWindowController
    {
        /// <summary>
        /// Receives the clicked button and its code. The window does not close itself on either
        /// button, so closing is left to the handler.
        /// </summary>
        public event Action<NSButton, int> Action;
        public AirMirrorAlertController(IntPtr handle) : base(handle) { Initialize(); }

        [Export("initWithCoder:")]
        public AirMirrorAlertController(NSCoder coder) : base(coder) { Initialize(); }

        public AirMirrorAlertController() : base("AirMirrorAlert") { Initialize(); }

        /// <summary>
        /// Loads the nib through the parameterless constructor, then attaches the handler.
        /// </summary>
        public AirMirrorAlertController(Action<NSButton, int> action) : this()
        {
            Action = action;
        }

        void Initialize()
        {

        }

        #region Window

        public new AirMirrorAlert Window { get { return (AirMirrorAlert)base.Window; } }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Outlets are connected only by the time AwakeFromNib runs, so wiring them any earlier
            // would find them null.
            initActions();
        }

        void initActions()
        {
            btnClose.Activated += delegate
            {
                onAction(btnClose, 1);
            };

            btnHow2Open.Activated += delegate
            {
                onAction(btnHow2Open, 0);
            };

            lblTitle.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Title");
            lblTitle.TextColor = ThemeColor.BlackTextColor;

            lblStep1.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Step1");
            lblStep2.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Step2");
            lblStep1Tip.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Step1_Text");
            lblStep1Tip.TextColor = ThemeColor.BlackTextColor;

            lblStep2Tip.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Step2_Text");
            lblStep2Tip.TextColor = ThemeColor.BlackTextColor;

            lblStep1Tip.ToolTip = lblStep1Tip.StringValue;
            lblStep2Tip.ToolTip = lblStep2Tip.StringValue;

            btnHow2Open.Title = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Guid");
            btnClose.Title = ResourcesHelper.GetString("Common_Close");

            // Resizes the link button to fit its localized title before it is styled.
            btnHow2Open.SizeToFit();
            ((tbFlatButton)btnHow2Open).SetStyle(ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor, false, true, true);

            ((tbButton)btnClose).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.DarkGray,
                    true, ResourcesHelper.GetImage("Button_Normal_Green.png"),
                    ResourcesHelper.GetImage("Button_Normal_Green.png"),
                    ResourcesHelper.GetImage("Button_Alternate_Green.png"));

            ((WhiteView)viewStep1).BackgroundColor = ThemeColor.GreenColor;
            ((WhiteView)viewStep2).BackgroundColor = ThemeColor.GreenColor;

            // The layer exists only once WantsLayer is set, so this must come before the corner
            // radius. Half the height rounds the ends fully; for example, a 20-point-high marker
            // gets radius 10.
            viewStep1.WantsLayer = true;
            viewStep1.Layer.CornerRadius = viewStep1.Frame.Height / 2f;

            viewStep2.WantsLayer = true;
            viewStep2.Layer.CornerRadius = viewStep2.Frame.Height / 2f;
        }

        void onAction(NSButton sender, int code)
        {
            if(sender == null)
            {
                return;
            }

            if(Action != null)
            {
                Action(sender, code);
            }
        }
    }
}
