/*
 * Walks the user through granting access to a device's external SD card, then checks whether
 * access was granted. AwakeFromNib calls initControls, which chooses one of three layouts from
 * version checks on the adapter's device and sizes the labels and the window to fit. The Done
 * button fetches device summaries on a background thread. afterGetDeviceSummaries then stores the
 * SD path and URI on the shared adapter, and either closes the window or shows an error. Both
 * buttons leave through closeWindow, which marks the prompt as shown and can ask the adapter to
 * refresh.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{

	[Register("Android5xAuthorizeController")]
	public partial class Android5xAuthorizeController : NSWindowController
	{
        /// <summary>
        /// Shared with the code that opened the window; this controller writes its SD card path,
        /// URI and display flag.
        /// </summary>
        AirFileAdapter _fileAdapter;

        /// <summary>
        /// Defaults to true for the nib constructors; when false, neither the RefreshMenu nor the
        /// RefreshNode callback is raised.
        /// </summary>
        bool _refreshNode = true;

		public Android5xAuthorizeController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public Android5xAuthorizeController (NSCoder coder) : base (coder)
		{
		}

        /// <summary>
        /// Only this constructor sets _fileAdapter, which initControls needs for its device checks.
        /// </summary>
        public Android5xAuthorizeController(AirFileAdapter fileAdapter, bool refreshNode) : base("Android5xAuthorize")
		{
            _fileAdapter = fileAdapter;
            _refreshNode = refreshNode;
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Layout errors are logged rather than rethrown, so the window still opens with
			// whatever was set before the failure.
			try
			{
                initControls();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Android5xAuthorizeController.AwakeFromNib");
			}
		}

		public new Android5xAuthorize Window
		{
			get { return (Android5xAuthorize)base.Window; }
		}

		void initControls()
		{
            lblSDAuthFail.StringValue = "";
			btnDoneSDAuth.Title = "File_Authorize_Done".LocalString();
			btnNextSDAuth.Title = "File_Authorize_NextTime".LocalString();
            // A button grows to its localized title width plus 20 when the title overflows; it
            // never shrinks.
            if(btnDoneSDAuth.AttributedTitle.Size.Width > btnDoneSDAuth.Frame.Width) 
            { 
                btnDoneSDAuth.SetFrameSize((new CGSize(btnDoneSDAuth.AttributedTitle.Size.Width + 20, btnDoneSDAuth.Frame.Height)).ToInt());
            }
            if (btnNextSDAuth.AttributedTitle.Size.Width > btnNextSDAuth.Frame.Width) 
            { 
                btnNextSDAuth.SetFrameSize((new CGSize(btnNextSDAuth.AttributedTitle.Size.Width + 20, btnNextSDAuth.Frame.Height)).ToInt());
            }

            // This runs after the resizing because it uses the final widths. With the indicator's
            // left edge at 400 and Done 80 wide, Done's origin x is 312, and Next sits 24 points
            // further left.
            btnDoneSDAuth.SetFrameOrigin((new CGPoint(progIndicatorAuth.Frame.Left - btnDoneSDAuth.Frame.Width - 8, btnDoneSDAuth.Frame.Top)).ToInt());
            btnNextSDAuth.SetFrameOrigin((new CGPoint(btnDoneSDAuth.Frame.Left - btnNextSDAuth.Frame.Width - 24, btnDoneSDAuth.Frame.Top)).ToInt());

			imgSDAuthGuid1.Image = ResourcesHelper.GetImage("file_authorize_step1.png");
            lblSDPrompt.TextColor = ThemeColor.CoralColor;
			lblSDAuthGuid1.StringValue = "File_Authorize_Guid_Text_1".LocalString();

            var contentFrame = Window.ContentView.Frame;
            // 0 is one centered step, 1 is two steps plus the prompt, 2 is two steps without it;
            // the first matching branch wins.
            var styleNum = 0;//Common_externalSD_Android10_tip
            if (AirHelper.IsEqualOrGreaterAndroid10x(_fileAdapter.Device) && _fileAdapter.Device.IsEqualOrGreaterGarroVik425())
            {
                lblAuthorizeTitle.StringValue = "Common_externalSD_Android10_tip".LocalString();
                lblSDAuthGuid1.SetFrameSize(new CGSize(450, 17));
                lblSDAuthGuid1.ToCenterX();
                imgSDAuthGuid1.ToCenterX();
			}
            else if (AirHelper.IsEqualOrGreaterAndroid7x(_fileAdapter.Device) && _fileAdapter.Device.IsEqualOrGreaterGarroVik425()) 
            { 
                styleNum = 1;
                lblAuthorizeTitle.StringValue = "Common_externalSD_new_new_title".LocalString();
                lblSDAuthGuid2.StringValue = "Common_externalSD_new_allow_button".LocalString();
                imgSDAuthGuid2.Image = ResourcesHelper.GetImage("file_authorize_step2_7x.png");
                lblSDPrompt.StringValue = "Common_externalSD_new_tip".LocalString();
			}
			else
            {
                styleNum = 2;

                lblAuthorizeTitle.StringValue = "File_Authorize_Guid_Title".LocalString();
                lblSDAuthGuid2.StringValue = "File_Authorize_Guid_Text_2".LocalString();
                imgSDAuthGuid2.Image = ResourcesHelper.GetImage("file_authorize_step2.png");
			}

            lblSDPrompt.Hidden = styleNum != 1;
            lblSDAuthGuid2.Hidden = styleNum == 0;
            imgSDAuthGuid2.Hidden = styleNum == 0;

            // One step gets a 450-wide label; two side-by-side steps get 210 each.
            var labelMaxSize = styleNum == 0 ? new CGSize(450, 100) : new CGSize(210, 100);

            var textBounds = lblSDAuthGuid1.TextBounds(labelMaxSize);
            if (styleNum == 0)
            {
                // Only style 0 centers the label by its measured width; each guide label is placed
                // 12 points plus its text height off imgSDAuthGuid1's Y.
                lblSDAuthGuid1.Frame = new CGRect((contentFrame.Width - textBounds.Width) / 2, imgSDAuthGuid1.Frame.Y - textBounds.Height - 12, textBounds.Width, textBounds.Height).ToInt();
            }
            else 
            { 
                lblSDAuthGuid1.Frame = new CGRect(lblSDAuthGuid1.Frame.X, imgSDAuthGuid1.Frame.Y - textBounds.Height - 12, labelMaxSize.Width, textBounds.Height).ToInt();                 
            }

            textBounds = lblSDAuthGuid2.TextBounds(labelMaxSize);
            // Guide 2 is also positioned from imgSDAuthGuid1's Y, so both columns line up on the
            // same image edge.
            lblSDAuthGuid2.Frame = new CGRect(lblSDAuthGuid2.Frame.X, imgSDAuthGuid1.Frame.Y - textBounds.Height - 12, labelMaxSize.Width, textBounds.Height).ToInt(); 

            // A hidden prompt adds no height.
            textBounds = lblSDPrompt.Hidden ? new CGRect(0, 0, 0, 0) : lblSDPrompt.TextBounds(new nfloat(100), 455);
            // With labels 34 and 51 high and no prompt, maxHeight is 51 + 0 + 34 = 85, and the
            // window grows by 85 - 34 = 51.
            var maxHeight = (lblSDAuthGuid1.Frame.Height > lblSDAuthGuid2.Frame.Height ? lblSDAuthGuid1.Frame.Height : lblSDAuthGuid2.Frame.Height) + textBounds.Height + 34 + 0;
            Window.SetContentSize((new CGSize(contentFrame.Width, contentFrame.Height + maxHeight - 34)).ToInt());
            lblSDPrompt.Frame = new CGRect(lblSDPrompt.Frame.X, lblSDAuthGuid1.Frame.Y - textBounds.Height - 12, 500, textBounds.Height).ToInt();


            labelMaxSize = new CGSize(460, 100);
            textBounds = lblAuthorizeTitle.TextBounds(labelMaxSize);
            // Reads the content height again rather than contentFrame, so the title is centered in
            // the space above the image after the resize; this must follow SetContentSize.
            lblAuthorizeTitle.Frame = new CGRect(lblAuthorizeTitle.Frame.X, imgSDAuthGuid1.Frame.Bottom + (Window.ContentView.Frame.Height - imgSDAuthGuid1.Frame.Bottom - textBounds.Height) / 2, textBounds.Width, textBounds.Height).ToInt();

			((tbButton)btnNextSDAuth).SetStyle(true, "3,3,3,3", ThemeColor.BlackTextColor, ThemeColor.GrayTextColor, true,
				NSImage_Extension.LocalImage("Button_Normal_White"), NSImage_Extension.LocalImage("Button_Normal_Gray"), NSImage_Extension.LocalImage("Button_Alternate_Gray"));
			((tbButton)btnDoneSDAuth).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.GrayTextColor, true,
				NSImage_Extension.LocalImage("Button_Normal_Green"), NSImage_Extension.LocalImage("Button_Normal_Gray"), NSImage_Extension.LocalImage("Button_Alternate_Green"));

            // Handlers are attached in initControls, so they are added once each time the nib
            // awakes.
            btnNextSDAuth.Activated += btnNextSDAuth_Activated;
            btnDoneSDAuth.Activated += btnDoneSDAuth_Activated;
		}

        void btnNextSDAuth_Activated(object sender, EventArgs e)
        {
            closeWindow(_refreshNode);
        }

		void btnDoneSDAuth_Activated(object sender, EventArgs e)
		{
            // Both buttons stay disabled while the request runs, which blocks a second request or
            // a close mid-check; afterGetDeviceSummaries enables them again.
            lblSDAuthFail.StringValue = "";
			progIndicatorAuth.Hidden = false;
			progIndicatorAuth.StartAnimation(null);
			btnNextSDAuth.Enabled = false;
			btnDoneSDAuth.Enabled = false;

            ExecuteResult result = ExecuteResult.Empty;
            // The first delegate does the work and the second runs on completion; they share
            // result through the captured local.
            ThreadManager.Shares.Start("GetDeviceSummaries", () => {
                result = _fileAdapter.GetDeviceSummaries();
            }, () => {
                afterGetDeviceSummaries(result);
            });
		}

        void closeWindow(bool refresh)
        {
			// Set on every close path, whether or not authorization succeeded.
			_fileAdapter.HasDisplay5xEx_SDCardAuthorize = true;
            if (refresh)
            {
                _fileAdapter.OnCallback(new AirFileOperateArgs()
                {
                    Operate = AirFileOperateEnum.RefreshNode,
                    DestFile = _fileAdapter.Ex_SDCard_Path,
                    CallFrom = AirFileOperateEnum.Refresh,
                });
            }
		    Close();
        }
        void afterGetDeviceSummaries(ExecuteResult result) 
        { 
            // The completion may arrive off the main thread, so the method re-enters itself on the
            // main thread before touching any controls.
            if (!NSThread.IsMain) 
            { 
                this.InvokeOnMainThread(() => {
                    this.afterGetDeviceSummaries(result);
                });
				return;
			}

            Log.Debug("afterGetDeviceSummaries->{0}", result.ToString());
			progIndicatorAuth.Hidden = true;
			progIndicatorAuth.StopAnimation(null);
			btnNextSDAuth.Enabled = true;
			btnDoneSDAuth.Enabled = true;

            if (result.Code == ResultCode.Success)
			{
				var resultstr = result.ToString();
                if (_refreshNode)
                {
                    _fileAdapter.OnCallback(new AirFileOperateArgs()
                    {
                        Operate = AirFileOperateEnum.RefreshMenu,
                        Message = resultstr
                    });
                }

                // An ex_sd of "no" means no card: the path becomes empty and the URI is cleared.
                // If parsing yields null, the adapter keeps its earlier values.
                var jobj = JsonParser.ParseString(resultstr);
				if (jobj != null)
				{
					_fileAdapter.Ex_SDCard_Path = jobj.GetString("ex_sd", false) == "no" ? "" : jobj.GetString("ex_sd", false);
                    _fileAdapter.Ex_SDCard_Uri = _fileAdapter.Ex_SDCard_Path.IsNotEmpty() ? jobj.GetString("ex_sd_uri", false) : "";
				}
				// A card path without a URI means access was not granted, so the window stays open
				// for another try.
				if (_fileAdapter.Ex_SDCard_Path.IsNotEmpty() && _fileAdapter.Ex_SDCard_Uri.IsEmpty())
				{
					lblSDAuthFail.StringValue = "File_Authorize_Error".LocalString();
					return;
				}
                closeWindow(_refreshNode);
			}
			else if (result.Code == -400 || result.Code == -200)
			{
				lblSDAuthFail.StringValue = "Common_Connection_Fail".LocalString();
			}
			else
			{
                lblSDAuthFail.StringValue = "File_Authorize_Error".LocalString();
			}
        }
    }
}
