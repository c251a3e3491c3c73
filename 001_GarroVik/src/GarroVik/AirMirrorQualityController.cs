/*
 * Lets the user pick one of three quality options in a borderless window and writes the choice
 * back to the public QualityMode field. The caller sets QualityMode before the window loads to
 * preselect an option, then reads it once the window closes; OK stores a value and closes, while
 * Cancel only closes. The option titles come from one of two string sets chosen by the stream
 * flag. The feature mode decides whether OK stores the plain or the D_ variant of the choice.
 */
using System;

using ObjCRuntime;
using Foundation;
using AppKit;
using System.Drawing;
using SeldeVia;

namespace GarroVik
{
	[Register ("AirMirrorQualityController")]
	public partial class AirMirrorQualityController : NSWindowController
	{
        /// <summary>
        /// Serves as both input and output: initControls reads it to check a radio option, and OK
        /// overwrites it. It keeps its old value if Cancel is used or no option is on.
        /// </summary>
        public AirMirrorQualityEnum QualityMode;
        /// <summary>
        /// When set, it replaces the default centering after the window is shown, so the handler is
        /// responsible for positioning.
        /// </summary>
        public EventHandler OnShowWindow;
        #region Constructors
        public AirMirrorQualityController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public AirMirrorQualityController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// NSWindowController loads its nib lazily on first Window access, so these fields are in
		/// place before AwakeFromNib reads them.
		/// </summary>
		public AirMirrorQualityController(bool useStream, AirFeatureTypeEnum mode) : base("AirMirrorQuality")
		{
            _useStream = useStream;
            _mode = mode;
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initWindow();
            initControls();
            initControlActions();
        }
		#endregion

        bool _useStream;
        /// <summary>
        /// Default used by the handle and coder constructors, which never set the mode.
        /// </summary>
        AirFeatureTypeEnum _mode = AirFeatureTypeEnum.AirMirror;
        public new AirMirrorQuality Window { get { return (AirMirrorQuality)base.Window; } }

        void initControls()
        {
            lblTitle.StringValue = "AirMirror_ChangeQuality_Title".LocalString();
            btnOk.Title = "Common_OK".LocalString();
            btnCancel.Title = "Common_Cancel".LocalString();

            // The leading spaces keep the title text apart from the radio image set below.
            optLD.Title = string.Format("   {0}", _useStream ? "am_setting_screen_qa_stream_speed_mode".LocalString() : "AirMirror_LD_Title".LocalString());
            optSD.Title = string.Format("   {0}", _useStream ? "am_setting_screen_qa_stream_auto_select_mode".LocalString() : "AirMirror_SD_Title".LocalString());
            optHD.Title = string.Format("   {0}", _useStream ? "am_setting_screen_qa_stream_quality_mode".LocalString() : "AirMirror_HD_Title".LocalString());
            optLD.Image = NSImage_Extension.LocalImage("radio-button-off");
            optLD.AlternateImage = NSImage_Extension.LocalImage("radio-button-on");
            optSD.Image = NSImage_Extension.LocalImage("radio-button-off");
            optSD.AlternateImage = NSImage_Extension.LocalImage("radio-button-on");
            optHD.Image = NSImage_Extension.LocalImage("radio-button-off");
            optHD.AlternateImage = NSImage_Extension.LocalImage("radio-button-on");

            // Plain and D_ values preselect the same option; any other value leaves all three off.
            switch (QualityMode)
            {
                case AirMirrorQualityEnum.HD:
                case AirMirrorQualityEnum.D_HD:
                    optHD.State = NSCellStateValue.On;
                    break;
                case AirMirrorQualityEnum.LD:
                case AirMirrorQualityEnum.D_LD:
                    optLD.State = NSCellStateValue.On;
                    break;
                case AirMirrorQualityEnum.SD:
                case AirMirrorQualityEnum.D_SD:
                    optSD.State = NSCellStateValue.On;
                    break;
            }

            ((tbButton)btnOk).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.DarkGray,
                true, ResourcesHelper.GetImage("Button_Normal_Green.png"),
                ResourcesHelper.GetImage("Button_Normal_Green.png"),
                ResourcesHelper.GetImage("Button_Alternate_Green.png"));

            ((tbButton)btnCancel).SetStyle(true, "3,3,3,3", ThemeColor.BlackTextColor, ThemeColor.DarkGray,
                    true, ResourcesHelper.GetImage("Button_Normal_White.png"),
                    ResourcesHelper.GetImage("Button_Normal_White.png"),
                    ResourcesHelper.GetImage("Button_Normal_Gray.png"));

            // Widens the window to fit the longest option plus 80 points, but only past 230. A
            // widest title of 180 gives 260 and a wider window, while 120 gives 200 and leaves the
            // size alone.
            nfloat maxWidth = 0f;
            foreach (var item in new NSButton[] { optLD, optSD, optHD })
            {
                item.SizeToFit();
                if (maxWidth < item.Frame.Width)
                {
                    maxWidth = item.Frame.Width;
                }
            }

            maxWidth += 80;
            if (maxWidth > 230)
            {
                var rect = Window.Frame;
                Window.SetFrame(new CoreGraphics.CGRect(rect.Left, rect.Top, maxWidth, rect.Height), true);
            }
        }

        /// <summary>
        /// The base call shows the window first, so the handler runs on a loaded, visible window.
        /// </summary>
        public override void ShowWindow(Foundation.NSObject sender)
        {
            base.ShowWindow(sender);
            if (OnShowWindow != null)
            {
                OnShowWindow(this, EventArgs.Empty);
            }
            else
            {
                this.ToCenter();
            }
        }

        void initWindow()
        {
            // Removes the standard title bar and buttons and stretches the rounded background view
            // over the whole window, behind its content.
            NSView_Extension.HideTitleBar(Window);
            Window.ContentView.Superview.AddSubview(viewQuality, NSWindowOrderingMode.Below, Window.ContentView.Superview.Subviews[0]);

            Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
            Window.StandardWindowButton(NSWindowButton.MiniaturizeButton).Hidden = true;
            Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;

            viewQuality.Frame = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, Window.Frame.Size);

            viewQuality.ToObject<WhiteView>().CornerRadius = 4f;
        }

        void initControlActions()
        {
            btnCancel.Activated += (sender, e) =>
            {
                Window.Close();
            };

            btnOk.Activated += (sender, e) =>
            {
                // Camera and VirtualDisplay store the D_ variants; every other mode stores the
                // plain ones.
                if (_mode == AirFeatureTypeEnum.Camera || _mode == AirFeatureTypeEnum.VirtualDisplay)
                {
                    // The checks run SD, HD, then LD, so if more than one option were on, SD would
                    // win.
                    if (optSD.State == NSCellStateValue.On)
                    {
                        QualityMode = AirMirrorQualityEnum.D_SD;
                    }
                    else if (optHD.State == NSCellStateValue.On)
                    {
                        QualityMode = AirMirrorQualityEnum.D_HD;
                    }
                    else if (optLD.State == NSCellStateValue.On)
                    {
                        QualityMode = AirMirrorQualityEnum.D_LD;
                    }
                }
                else {
                    if (optSD.State == NSCellStateValue.On)
                    {
                        QualityMode = AirMirrorQualityEnum.SD;
                    }
                    else if (optHD.State == NSCellStateValue.On)
                    {
                        QualityMode = AirMirrorQualityEnum.HD;
                    }
                    else if (optLD.State == NSCellStateValue.On)
                    {
                        QualityMode = AirMirrorQualityEnum.LD;
                    }
                }
                Window.Close();
            };

            // The three buttons are made mutually exclusive by hand, each click turning the other
            // two off.
            optSD.Activated += (sender, e) =>
            {
                optHD.State = NSCellStateValue.Off;
                optLD.State = NSCellStateValue.Off;
                optSD.State = NSCellStateValue.On;
            };

            optHD.Activated += (sender, e) =>
            {
                optSD.State = NSCellStateValue.Off;
                optLD.State = NSCellStateValue.Off;
                optHD.State = NSCellStateValue.On;
            };

            optLD.Activated += (sender, e) =>
            {
                optHD.State = NSCellStateValue.Off;
                optSD.State = NSCellStateValue.Off;
                optLD.State = NSCellStateValue.On;
            };
        }
	}
}
