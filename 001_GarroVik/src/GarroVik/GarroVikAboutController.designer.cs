namespace GarroVik
{
	using System.Linq;
	using System.Text;
	using Foundation;
	using ObjCRuntime;
	using System;
	using AppKit;
	using CoreGraphics;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;


	[Register("GarroVikAboutController")]
	public class GarroVikAboutController : NSWindowController, ICWindow
	{
		[Outlet]
		AppKit.NSButton btnGarroVik { get; set; }

		[Outlet]
		AppKit.NSButton btnPrivacy { get; set; }

		[Outlet]
		AppKit.NSImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSTextField lblCompany { get; set; }

		[Outlet]
		AppKit.NSTextField lblIntroduce { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblVersion { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (imgIcon != null)
			{
				imgIcon.Dispose();
				imgIcon = null;
			}

			if (btnPrivacy != null)
			{
				btnPrivacy.Dispose();
				btnPrivacy = null;
			}

			if (btnGarroVik != null)
			{
				btnGarroVik.Dispose();
				btnGarroVik = null;
			}

			if (lblCompany != null)
			{
				lblCompany.Dispose();
				lblCompany = null;
			}

			if (lblTitle != null)
			{
				lblTitle.Dispose();
				lblTitle = null;
			}

			if (lblVersion != null)
			{
				lblVersion.Dispose();
				lblVersion = null;
			}
            
            if (lblIntroduce != null)
            {
                lblIntroduce.Dispose();
                lblIntroduce = null;
            }
        }

		public void InitControlTitles(ICWindowEventArgs e)
		{
            using (var pool = new NSAutoreleasePool())
            {
                lblTitle.StringValue = ResourcesHelper.GetString("About_Title");
                lblVersion.StringValue = string.Format(ResourcesHelper.GetString("About_Version"), SeldeVia.Common.GetSoftVersionDescription() + (SeldeVia.Common.IsBeta ? " (Beta)" : "") + (AirHelper.IsDevelop ? $" ({SeldeVia.Common.GetBundleVersion()})" : ""));
                lblIntroduce.StringValue = ResourcesHelper.GetString("About_Text");
                lblCompany.StringValue = ResourcesHelper.GetString("Common_copyright_info");

                btnGarroVik.Title = ResourcesHelper.GetString("About_Website_Button");
                btnPrivacy.Title = ResourcesHelper.GetString("About_Privacy_Button");

                btnGarroVik.SizeToFit();
                if (btnGarroVik.Frame.Width < 80)
                {
                    btnGarroVik.SetFrameSize(new CGSize(80, btnGarroVik.Frame.Height));
                }
                btnPrivacy.SizeToFit();
                if (btnPrivacy.Frame.Width < 90)
                {
                    btnPrivacy.SetFrameSize(new CGSize(90, btnPrivacy.Frame.Height));
                }
                btnPrivacy.SetFrameOrigin(new CGPoint(btnGarroVik.Frame.Left + btnGarroVik.Frame.Width - 2, btnPrivacy.Frame.Top));
       
                lblVersion.SizeToFit();
            }
        }

		public string Url
		{
			get;
			set;
		}

		public string Identify
		{
			get
			{
				return "";
			}
		}

		public override void ShowWindow(NSObject sender)
		{
			base.ShowWindow(sender);
			if (Window != null)
			{
				NSApplication.SharedApplication.ChangeWindowsItem(Window, ResourcesHelper.GetString("MainMenu_About"), false);
			}
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            this.ToCenter();
        }

		public void Resize(ICWindowEventArgs e)
		{
		}

		public AirDevice CurrentDevice
		{
			get;
			set;
		}

		public NSView View
		{
			get
			{
				return Window.ContentView;
			}
		}

		public void Reload(ICWindowEventArgs e)
		{
		}

		public void WhenClose(ICWindowEventArgs e)
		{
		}

		public void Load(ICWindowEventArgs e)
		{
		}

		public void AddOwner(ICWindowEventArgs e)
		{
		}

		public void Active(ICWindowEventArgs e)
		{
		}

		public void Deactivate(ICWindowEventArgs e)
		{
		}

		public void SendAction(string actionName, params object[] args)
		{
		}

		#region Constructors

		// Called when created from unmanaged code
		public GarroVikAboutController(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public GarroVikAboutController(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		// Call to load from the XIB/NIB file
		public GarroVikAboutController() : base("GarroVikAbout")
		{
			Initialize();
		}
		
		// Shared initialization code
		void Initialize()
		{
		}

		#endregion

		//strongly typed window accessor
		public new GarroVikAbout Window
		{
			get
			{
				return (GarroVikAbout)base.Window;
			}
		}

		public bool ShowPushFailedView
		{
			get
			{
				return false;
			}
		}

		public NSWindowController WindowController
		{
			get
			{
				return this;
			}
		}

		public NSViewController ViewController
		{
			get
			{
				return null;
			}
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
            this.InitControlTitles(ICWindowEventArgs.Empty);
			initControlActions();
			initControls();
		}

		private void initControls()
		{
            using (new NSAutoreleasePool())
            {
                Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                Window.StandWindowButtonHide(NSWindowButton.FullScreenButton);
                Window.StandWindowButtonHide(NSWindowButton.ZoomButton);

                if (!SeldeVia.Common.IsLessMacOS10x10())
                {
                    Window.TitlebarAppearsTransparent = true;
                    Window.MovableByWindowBackground = true;
                }

                lblVersion.TextColor = ThemeColor.DarkGrayTextColor;
                lblIntroduce.TextColor = ThemeColor.DarkGrayTextColor;
                lblCompany.TextColor = ThemeColor.Gray;
            }


			Window.Center();
        }

		private void initControlActions()
		{
			btnGarroVik.Action = new ObjCRuntime.Selector("btnGarroVik_Action:");
            btnPrivacy.Action = new ObjCRuntime.Selector("btnPrivacy_Action:");
		}

        [Export("btnPrivacy_Action:")]
        void btnPrivacy_Action(AppKit.NSButton sender)
        {
            AirHelper.OpenUrl(string.Format(AirSetting.UrlPrivacyPolicy, AirConfig.Share.FilterLanguageName), true);
        }

		[Export("btnGarroVik_Action:")]
		void btnGarroVik_Action(AppKit.NSButton sender)
		{
            AirHelper.GotoGarrovikWeb();
		}
	}
}
