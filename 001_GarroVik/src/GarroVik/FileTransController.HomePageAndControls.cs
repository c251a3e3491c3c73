/*
 * Builds and drives the home tab's embedded web page and sets up most of the file-transfer
 * screen's controls. initControls runs the setup: it styles buttons, wires the device and
 * nearby-transfer tables, and calls initHomeWebview, which hooks the page-load events and
 * navigation buttons and then makes the first loadHomePage call. loadHomePage packs account and
 * device details into an encrypted URL query and loads it. setprgHomeStatus switches the view
 * between its loading and idle states, and the page-load events keep the Back and Forward buttons
 * in step with the web view's history. Page scripts call back through TBWebView handlers to open
 * links, show native two-button alerts or trigger an account switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using Newtonsoft.Json.Linq;
using ObjCRuntime;
using Serilog;
using Serilog.Events;
using WebKit;

namespace GarroVik
{      
	public partial class FileTransController : NSViewController , ICWindow
	{ 
        /// <summary>
        /// Toggles between the loading state (progress bar shown, refresh button spinning,
        /// repeating timer running) and the idle state (bar hidden, static refresh icon, timer
        /// invalidated). The progress value is reset to 0 either way.
        /// </summary>
        private void setprgHomeStatus(bool state) {                        
            var frame = viewRight.Frame;
            prgHome.Hidden = !state;
            // The refresh button's own image is cleared while it animates, so only the spinning
            // drawing shows; the idle branch puts back the "home_refresh" image.
            var tempBtnHomeRfresh = btnHomeRefresh as tbButton;
            if (!state)
            {
                tempBtnHomeRfresh.StopAnimation();
                tempBtnHomeRfresh.Image = NSImage_Extension.LocalImage("home_refresh");
            }
            else
            {
                tempBtnHomeRfresh.Image = null;
                tempBtnHomeRfresh.StartAnimation();
            }
            
            (prgHome as tbProgressbarImageView).ProgressValue = 0;
            
            if (state)
            {
                // The web view fills viewRight minus the tool bar height. For example, a 600-high
                // viewRight with a 40-high tool bar gives a 560-high web view at origin (0,0).
                homeWebView.SetFrameSize(new CGSize(frame.Width, frame.Height - viewHomeTools.Frame.Height));
                homeWebView.SetFrameOrigin(new CGPoint(0, 0));
                // A new repeating 1-second timer fires tmrLoadWeb_FireMethod on this controller.
                // It is stored in _tmrLoadWeb so the idle branch can invalidate it.
                _tmrLoadWeb = NSTimer.CreateScheduledTimer(1.0, this, new Selector("tmrLoadWeb_FireMethod"), null, true);
            }
			else
            {
                homeWebView.SetFrameSize(new CGSize(frame.Width, frame.Height - viewHomeTools.Frame.Height));
                homeWebView.SetFrameOrigin(new CGPoint(0, 0));
                _tmrLoadWeb?.Invalidate();
            }
        }

        /// <summary>
        /// Reacts to the error image's buttons. Only the "reload" key does anything, and it starts
        /// a fresh home-page load; any other key is ignored.
        /// </summary>
        private void imgHomeError_ButtonClick(object sender, EventArgs e)
        {
	        switch ((sender as DrawControl).ButtonKey)
	        {
		        case "reload":
			        loadHomePage();
			        break;
				default:break;
	        }
        }
        /// <summary>
        /// Starts a full load of the home page. The URL is rebuilt each time, so the timestamp
        /// inside the encrypted payload is always current.
        /// </summary>
        void loadHomePage()
        {
            setprgHomeStatus(true);            
            imgHomeError.Hidden = true;
            homeWebView.Hidden = false;

            // Turning the back/forward list off and then on again, and disabling both buttons,
            // starts the reloaded home page with no navigation history to return to.
            homeWebView.SetMaintainsBackForwardList(false);
            homeWebView.SetMaintainsBackForwardList(true);
            btnHomeBack.Enabled = false;
            btnHomeForward.Enabled = false;
            // The payload carries account id, device id, MAC address, UI language, app and OS
            // versions, device type, country, account email and a millisecond Unix timestamp.
            var obj = new JObject();
           
            obj.Add("account_id", AirSocket.Shares.User.AccountId);
            obj.Add("device_id", AirSocket.Shares.User.DeviceID);
            obj.Add("mac", SeldeVia.Common.GetMacAddress());
            obj.Add("language", AirConfig.Share.CLanguageName);
            obj.Add("app_ver", SeldeVia.Common.GetSoftVersion());
            obj.Add("os_ver", SeldeVia.Common.GetMacOSVersion());
            obj.Add("device_type", AirHelper.Device_Type);
            obj.Add("country", AirSocket.Shares.User.Country);
            obj.Add("email", AirSocket.Shares.User.Account);
            obj.Add("timestamp", DateTimeHelper.CurrentUnixMilliseconds);
            // Serialized without indentation, so the string handed to encryption is a single
            // compact line.
            var temp = obj.ToString(Newtonsoft.Json.Formatting.None);
            temp = AirHelper.GetEncryptString(temp, AirCommon.Get_New_Key);
            // AirSetting.UrlHome is filled in order with the lowercased language, the encrypted
            // payload, and 0 when no account is logged in or 1 otherwise.
            var url = new NSUrlRequest(NSUrl.FromString(string.Format(AirSetting.UrlHome, AirConfig.Share.CLanguageName.ToLower(), temp, _socket.IsNotAccountLogin ? 0 : 1)));
            homeWebView.MainFrame.LoadRequest(url);
        }
        
        /// <summary>
        /// One-time setup of the home web view. It styles the refresh spinner and the 1-point
        /// progress bar, subscribes to frame-load events and the Back, Forward and Refresh buttons,
        /// attaches the page-script handlers, and finishes with the first loadHomePage.
        /// </summary>
        void initHomeWebview()
        {            
            (btnHomeRefresh as tbButton).SetAnimation(ThemeColor.DarkGray, 0, 1, 6, 360 - 40, true);
            (btnHomeRefresh as tbButton).Interval = 0.009;
            (prgHome as tbProgressbarImageView).CornerValue = 0;             
            (prgHome as tbProgressbarImageView).BackGroundColor = ThemeColor.LightGray;
            (prgHome as tbProgressbarImageView).ProgressColor = ThemeColor.DoderBlue;
            // The progress bar becomes a 1-point-high strip across the full width of its
            // superview, anchored at the origin.
            prgHome.SetFrameSize(new CGSize(prgHome.Superview.Frame.Width, 1));
            prgHome.SetFrameOrigin(CGPoint.Empty);            
            (viewHomeTools as WhiteView).DrawLineBorder = DrawLineBorder_Enum.Bottom;
            (viewHomeTools as WhiteView).LineColor = ThemeColor.LightGray;
            // The frame-load delegate is kept alive only through the web view's FrameLoadDelegate
            // property; the lambdas below capture this controller's fields.
            var controller = new tbWebFrameLoadDelegateForFeedback(false);
            homeWebView.FrameLoadDelegate = controller; 
            controller.OnProvisionalLoad += (object sender, EventArgs e) =>
            {
	            btnHomeBack.Enabled = homeWebView.CanGoBack();
	            btnHomeForward.Enabled = homeWebView.CanGoForward();
	            // A navigation started inside the page, such as clicking a link, arrives here
	            // while idle, so the loading state is switched back on.
	            if (prgHome.Hidden) setprgHomeStatus(true);
            };
            
            controller.OnCommitedLoad += (object sender, EventArgs e) => { 
	            btnHomeBack.Enabled = homeWebView.CanGoBack();
	            btnHomeForward.Enabled = homeWebView.CanGoForward();
            };
            
            controller.OnFinishedLoad += (object sender, EventArgs e) => { 
	            btnHomeBack.Enabled = homeWebView.CanGoBack();
	            btnHomeForward.Enabled = homeWebView.CanGoForward();
	            // Exposes the web view to the page's scripts under the name "TBWebView". This is
	            // repeated after every finished load and every Back/Forward step because each new
	            // page gets a fresh script window object.
	            homeWebView.WindowScriptObject.SetValueForKey(homeWebView, new NSString("TBWebView"));
	            // Re-applies the same size used in setprgHomeStatus, but measured from viewHome
	            // rather than viewRight.
	            homeWebView.Frame = new CGRect(0, 0, (viewHome.Frame.Size.Width), viewHome.Frame.Size.Height - viewHomeTools.Frame.Height);
            };
            
            // A failed start of navigation only leaves the loading state; the error image is not
            // shown from here.
            controller.OnFailedProvisionalLoad += (object sender, EventArgs e) => { 
	            setprgHomeStatus(false);
            };
            
            // Button states are read again after GoBack/GoForward so that reaching either end of
            // the history disables the matching button.
            btnHomeBack.Activated += (object sender, EventArgs e) =>
            {
	            homeWebView.GoBack();
	            btnHomeForward.Enabled = homeWebView.CanGoForward();
	            btnHomeBack.Enabled = homeWebView.CanGoBack();
	            homeWebView.WindowScriptObject.SetValueForKey(homeWebView, new NSString("TBWebView"));
            };
            
            btnHomeForward.Activated += (object sender, EventArgs e) =>
            {
	            homeWebView.GoForward();
	            btnHomeForward.Enabled = homeWebView.CanGoForward();
	            btnHomeBack.Enabled = homeWebView.CanGoBack();
	            homeWebView.WindowScriptObject.SetValueForKey(homeWebView, new NSString("TBWebView"));
            };
            
            btnHomeRefresh.Activated += (object sender, EventArgs e) =>
            {
	            // While the spinner is animating, which is the loading state set up by
	            // setprgHomeStatus(true), clicks are ignored.
	            if ((btnHomeRefresh as tbButton).IsAnimation)
	            {
		            return;
	            }

	            if (prgHome.Hidden)
	            {
		            // With history present, only the current page is reloaded. Without history,
		            // loadHomePage builds a new encrypted URL and resets everything.
		            if (homeWebView.CanGoBack() || homeWebView.CanGoForward())
		            {
			            homeWebView.Reload(this);
			            return;
		            }
		            else
		            {
			            loadHomePage();
		            }
	            }
	            else
	            {
		            // When the bar is visible but the spinner is not animating, the click acts as
		            // Stop: loading is cancelled and the view returns to idle.
		            homeWebView.MainFrame.StopLoading();
		            setprgHomeStatus(false);
	            }
            };

            var tempHomeWebView = homeWebView.ToObject<TBWebView>();
            // Each handler is removed before it is added, so running this setup again never
            // attaches the same handler twice.
            tempHomeWebView.DialogActionHandler -= homeWebView_DialogAction;
            tempHomeWebView.DialogActionHandler += homeWebView_DialogAction;
            tempHomeWebView.TriggerActiveHandler -= homeWebView_TriggerActive;
            tempHomeWebView.TriggerActiveHandler += homeWebView_TriggerActive;
            tempHomeWebView.TriggerNavigatingEventHandler -= homeWebView_TriggerNavigatingEventHandler;
            tempHomeWebView.TriggerNavigatingEventHandler += homeWebView_TriggerNavigatingEventHandler;
            loadHomePage();
        }

        /// <summary>
        /// Opens a URL requested by the page outside the web view after URL-decoding it. An empty
        /// argument is ignored.
        /// </summary>
        private void homeWebView_TriggerNavigatingEventHandler(string args)
        {
	        if (!args.IsEmpty())
	        {
		        AirHelper.OpenUrl(WebHelper.Share.UrlDecode(args));
	        }
        }
        
        /// <summary>
        /// Shows a native two-button alert described by the page's JSON (title, content,
        /// buttons[]). Whichever button is pressed, the matching button's "callback" script method
        /// is called back in the page.
        /// </summary>
        private void homeWebView_DialogAction(JToken args)
        {
	        if (args == null) { return; }
	        
	        try
	        {
		        JObject obj = args.ToObject<JObject>();
		        String title = obj.GetValue<string>("title");
		        String content = obj.GetValue<string>("content");
		        JArray buttons = obj.GetValue<JArray>("buttons");
		        // At least two buttons are needed; with zero or one, no alert appears. Entries
		        // past index 1 are ignored.
		        if (buttons != null && buttons.Count > 1)
		        {
			        // Index 0 becomes the alternate button and index 1 the default button;
			        // AirAlert takes the default text before the alternate text.
			        var alternateButton = buttons.ToList<JToken>()[0].ToObject<JObject>();
			        var defaultButton = buttons.ToList<JToken>()[1].ToObject<JObject>();
			        AirAlert _alert = new AirAlert(title, defaultButton.GetValue<string>("text"),
				        alternateButton.GetValue<string>("text"), content);
			        // Any code other than AirAlert.DefaultButton, including a dismissal, runs the
			        // alternate button's callback.
			        _alert.Action = delegate(nint code)
			        {
				        if (code == AirAlert.DefaultButton)
				        {
					        homeWebView.ToObject<TBWebView>()
						        .CallWebScriptMethod(defaultButton.GetValue<string>("callback"));
				        }
				        else
				        {
					        homeWebView.ToObject<TBWebView>()
						        .CallWebScriptMethod(alternateButton.GetValue<string>("callback"));
				        }
			        };
			        _socket.ShowAlert(_alert);
		        }
	        }
	        catch (Exception e)
	        {
		        // Malformed JSON or a failed cast is only logged as a warning, so the page is
		        // never shown an error.
		        Log.Warning(e, "homeWebView_DialogAction");
	        }
        }

        private void homeWebView_TriggerActive(string operation, JToken args)
        {
	        // Only the operation string "18" is handled; it asks the socket layer to switch
	        // accounts. All other operations are ignored.
	        if (operation.Compare("18"))
	        {
		        _socket.OnCallbackForSwitchAccount();
	        }
        }
        
        /// <summary>
        /// Applies the green split-button style to btnOption with the "arrow-d.png" image.
        /// initControls applies the same style inline but with "ic_btnsent_down.png", so the image
        /// depends on which runs last.
        /// </summary>
        void setbtnOption()
        {
            var tempOption = btnOption.ToObject<tbButton>();
            tempOption.SetStyle(true, "3,3,3,3",ThemeColor.White, ThemeColor.Gray, true,
                ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), 	ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            tempOption.DrawLineBorder = DrawLineBorder_Enum.Left;                       
            tempOption.LineColor = ThemeColor.White;
            tempOption.Image = NSImage_Extension.LocalImage("arrow-d.png");
            tempOption.AllowsImageDarker = false;
        }
                             
        /// <summary>
        /// Main control setup. Reload runs first, then the home web view is initialized, which
        /// triggers its first load before the rest of the styling and wiring below.
        /// </summary>
        private void initControls()
        {           
            Reload(ICWindowEventArgs.Empty);
            btnAirMirror.Hidden = true;
            btnEmoji.Hidden = true;
            initHomeWebview();
            btnHomeRefresh.ToObject<tbButton>().ButtonName = "btnHomeRefresh";
            // Nearby-transfer rows are 60 high and may have no selection; activation and
            // double-click are routed to separate handlers.
            var nearbyDelegate = new tbTableViewDelegateForNearbyTransfer(tbvNearbyTrans);
            nearbyDelegate.Activated += new EventHandler(nearbyDelegate_Activate);
            tbvNearbyTrans.Delegate = nearbyDelegate;
            tbvNearbyTrans.AllowsEmptySelection = true;
            tbvNearbyTrans.RowHeight = 60;
            tbvNearbyTrans.DoubleClick += new EventHandler(tbvNearbyTrans_DoubleClick);
            // The device table requires a selection and uses 48-high rows and 32-high group rows.
            // The delegate reports selection changes, group rows, activation and refresh requests
            // back to this controller.
            var tbvDevicesDelegate = new tbTableViewDelegateForDevicesEx(tbvDevices, tbvDevices_SelectionDidChange);
            tbvDevices.Delegate = tbvDevicesDelegate;
            tbvDevicesDelegate.GroupRowHeight = 32;
            tbvDevicesDelegate.IsGroupItem += this.tbvDevices_IsGroup;
            tbvDevicesDelegate.Activated += new EventHandler(tbvDevices_Activated);
            tbvDevicesDelegate.RefreshDevice += tbvDevices_RefreshDevices;
            tbvDevices.AllowsEmptySelection = false;
            tbvDevices.RowHeight = 48;
            tbvDevices.ShouldClick += this.tbvDevices_ShouldClick;
            // Hover rules per cell identifier: "action_delete" is shown on mouse-over and
            // "TipCountOfFileTransfer" is hidden.
            tbvDevices.HoverIdentifiers.Add("action_delete", TableRowMouseHoverEnum.Show);
            tbvDevices.HoverIdentifiers.Add("TipCountOfFileTransfer", TableRowMouseHoverEnum.Hide);
            // The message box's drag and key-equivalent events are hooked with the same
            // remove-then-add pattern, so repeated setup keeps a single subscription.
            var tbtxtContent = txtContent.ToObject<tbTextView>();
            tbtxtContent.PerformDragEventhandler -= performDrag;
            tbtxtContent.PerformDragEventhandler += performDrag;
            tbtxtContent.DraggingOperation-=draggingUpdated;
            tbtxtContent.DraggingOperation+=draggingUpdated;
            tbtxtContent.KeyEquivalentEvent -= txtContent_KeyEquivalentEvent;
            tbtxtContent.KeyEquivalentEvent += txtContent_KeyEquivalentEvent;
            var txtContentDelegate = new TBTextViewDelegate(txtContent, true);
            txtContentDelegate.InsertNewLine -= txtContent_InsertNewLine;
            txtContentDelegate.InsertNewLine += txtContent_InsertNewLine;

            txtContent.Font = ThemeFont.SystemFontRegular;
            txtContent.UsesFontPanel = false;
            
            (btnAddFriend as tbButton).ButtonName = "btnAddFriend";
            (btnAddFriend as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Alternate_Green.png"));
			(btnAddFriend as tbButton).Image = ResourcesHelper.GetImage("btn_friend_add.png");
			(btnAddFriend as tbButton).ImagePosition = NSCellImagePosition.ImageLeft;
            (btnAddFriend as tbButton).AllowsImageDarker = false;
            (btnCancel as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.BlackTextColor, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Alternate_Gray.png"));
            (btnDelete as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            
            (btnRenameSave as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            (btnRenameSkip as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.CornflowerBlue, ThemeColor.DarkGray, true, true);
            
            (btnEmailGuideGo as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            
            (btnComopseAnother as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.BlackTextColor, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Alternate_Gray.png"));
            
            (btnEmailGuideNoTip as tbButton).SetStyle(true, "3,3,3,3",ThemeColor.BlackTextColor, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Alternate_Gray.png"));
            
            (btnAddFriendFromEmail as tbButton).SetStyle(true, "3,3,3,3",ThemeColor.White, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Alternate_Green.png"));

            (btnRefreshDevices as tbButton).AllowHandCursor = true;
            (btnRefreshDevices as tbButton).SetAnimation(ThemeColor.Black, 0, 1, 6, 360 - 40,true);
            
            (btnDeleteAll as tbFlatButton).SetStyle(null, ThemeColor.RoyalBlue, false, true, true);

            (viewTalk as WhiteView).LineColor = ThemeColor.LineColor;
            (viewTalk as WhiteView).DrawLineBorder = DrawLineBorder_Enum.Top;

            // Writes 0 to the collection view's "_animationDuration" key through key-value coding.
            collectionView.SetValueForKey(NSNumber.FromInt32(0), new NSString("_animationDuration"));
            // Equal minimum and maximum sizes pin every collection item to 150×160.
            collectionView.MinItemSize = new CGSize(150, 160);
            collectionView.MaxItemSize = new CGSize(150, 160);
             
            // The tab panel's height is viewRight's height minus _tabPanelTopPadding; its width is
            // kept.
            tabPanel.SetFrameSize(new CGSize(tabPanel.Frame.Width, (viewRight.Frame.Height - _tabPanelTopPadding)));
            
            (btnSend as tbButton).SetStyle(true, "3,3,3,3",ThemeColor.White, ThemeColor.Gray, true,
	            ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), 	ResourcesHelper.GetImage("Button_Alternate_Green.png"));

            var option = btnOption.ToObject<tbButton>();
            option.SetStyle(true, "3,3,3,3",ThemeColor.White, ThemeColor.Gray, true,
	            ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), 	ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            option.DrawLineBorder = DrawLineBorder_Enum.Left;                       
            option.LineColor = ThemeColor.White;
            option.Image = NSImage_Extension.LocalImage("ic_btnsent_down.png");
            option.AllowsImageDarker = false;
            
            btnNotScanTip.ToObject<tbFlatButton>().SetStyle(null, ThemeColor.LinkUrlColor, false, true, true);

            viewNearbyRecordTool.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Bottom;
            viewNearbyRecordTool.ToObject<WhiteView>().SetStyle("FileTrans_Nearby_RecvFile_Title".LocalString(), ThemeFont.SystemFontRegular, ThemeColor.GrayTextColor);
            imgScanGif.ToObject<ActionImageView>().AllowAddHandCursor = true;
            setimgNoNearbyRecord();
			settxtNotFoundNearby();
			// Adding friends is hidden when no account is logged in.
			btnAddFriend.Hidden = _socket.IsNotAccountLogin;           
			CustomTextFieldFormatter formatter = new CustomTextFieldFormatter(100);
            lblTabDeviceName.Formatter = formatter;
            // Runs on each edit of the device-name label. It warns when the name is too long and
            // resizes both the label and the tab title to fit the text.
            formatter.Editing += (object sender, string partialString) =>
            {
	            // Any earlier tip under the "formatter.Editing" key is hidden first, so at most
	            // one length warning shows at a time.
	            _guidTip?.HideTip("formatter.Editing", null);
	            if (partialString.Length > _deviceNameMaxLen)
	            {
		            _guidTip?.ShowTip("formatter.Editing", viewTab,
						string.Format("Common_rename_toolong".LocalString(), _deviceNameMaxLen), 3);
	            }

	            // The label width is the measured text width plus 6, clamped to the range from 12
	            // to _maxInputTextLen. For example, text measuring 80 gives 86, and empty text
	            // gives 12.
	            var width = partialString.IsEmpty() ? 12 : lblTabDeviceName.AttributedStringValueWidth(partialString) + 6;
	            if (width < 12)
	            {
		            width = 12;
	            }
	            else if (width >= _maxInputTextLen)
	            {
		            width = _maxInputTextLen;
	            }
            
	            lblTabDeviceName.SetFrameSize(new CGSize(width, 17).ToInt());
	            
	            lblTabDeviceName.SetFrameOrigin(new CGPoint(imgTabIcon.Frame.Right + 4, lblTabDeviceName.Frame.Y));
	            // The tab title width is the label's right edge plus 26, but never less than the
	            // panel's MinTitleWidth. For example, an icon ending at 20 puts the label at x 24;
	            // an 86-wide label then ends at 110, giving 136, and a minimum of 150 would win.
	            var titleWith = (lblTabDeviceName.Frame.Right) + 26;
	            var minWidth = tabPanel.ToObject<tbTabPanel>().MinTitleWidth;
	            
	            if(titleWith > minWidth)
		            tabPanel.ToObject<tbTabPanel>().TitleWidth = (float) titleWith;
	            else
		            tabPanel.ToObject<tbTabPanel>().TitleWidth = minWidth;
            };

            // A key equivalent with modifier bit 0x40000 set and key code 36 or 76 is reported as
            // handled, so the label swallows it. Every other key goes on to normal handling.
            lblTabDeviceName.ToObject<ActionTextField>().KeyEquivalentEvent += theEvent =>
            {
	            if (((long) theEvent.ModifierFlags & 0x40000) == 0x40000)
	            {
		            if (theEvent.KeyCode == 36 || theEvent.KeyCode == 76)
		            {
			            return true;
		            }
	            }

	            return false;
            };
            
            // Returning true for "insertNewlineIgnoringFieldEditor:" marks that command as
            // handled, so no line break can be entered in the device name.
            lblTabDeviceName.DoCommandBySelector = (NSControl control, NSTextView textView, Selector commandSelector) =>
            {
	            if (commandSelector.Name == "insertNewlineIgnoringFieldEditor:")
	            {
		            return true;
	            }

	            return false;
            };
        }

        /// <summary>
        /// Only records an analytics event for the refresh click; no device refresh happens in this
        /// handler.
        /// </summary>
        private void tbvDevices_RefreshDevices(object sender, EventArgs e)
        {
	        TDConnector.Shares.Collect(null, AirModelKey.FileTransfer, AirModelKey.ClickFileTransferRefreshDevices);
        }

        /// <summary>
        /// Sends the message on a key equivalent only when modifier bit 0x40000 is set,
        /// AirConfig.Share.SendTextType is 1, and the key code is 76 or 36. Everything else,
        /// including a null event, returns false so the text view handles it.
        /// </summary>
        private bool txtContent_KeyEquivalentEvent(NSEvent theEvent)
        {
	        if (theEvent != null)
	        {
		        if (((long)theEvent.ModifierFlags & 0x40000) == 0x40000 && AirConfig.Share.SendTextType == 1)
		        {
			        if (theEvent.KeyCode == 76 || theEvent.KeyCode == 36)
			        {
				        sendText();
				        return true;
			        }
		        }
	        }
	        return false;
        }

        /// <summary>
        /// Fills the "no nearby device found" text view with a localized tip that includes this
        /// machine's IP address. Linked words in it get clickable styling, and clicks on them are
        /// handled by txtNotFoundNearby_CustomLinkAction.
        /// </summary>
        void settxtNotFoundNearby()
        {
            var txtView = txtNotFoundNearby as tbTextView;
            txtView.BackgroundColor = ThemeColor.White;
            // A 20-point minimum and maximum line height with no extra spacing gives every line of
            // the tip the same height.
            NSMutableParagraphStyle paragraphStyle = (NSParagraphStyle.DefaultParagraphStyle.MutableCopy()) as NSMutableParagraphStyle;
            float spacing = 0f;
            paragraphStyle.LineSpacing = spacing;
            paragraphStyle.MinimumLineHeight = 20.0f;
            paragraphStyle.MaximumLineHeight = 20.0f;
            txtView.DefaultParagraphStyle = paragraphStyle;
            var str = "FileTrans_Nearby_NotFoudDevice_Tip".LocalString();
            List<AttributeNode> nodes=null;
			// The localized template is formatted with the IP address and then split into nodes;
			// nodes with a Key mark the link spans.
			nodes = string.Format(str, SeldeVia.Common.GetIPAddress()).ToLinkNodes();
			
            // Link attributes over the old text are removed before the new value is set. The
            // length check avoids building a range over empty text.
            if(txtView.Value.Length>0)
	            txtView.TextStorage.RemoveAttribute((string)NSStringAttributeKey.Link, new NSRange(0,txtView.Value.Length));
			txtView.AllowsAutoResize = true;
			txtView.AdjustHeight  = 10f;
            txtView.Value = nodes.ToJoin();
            txtView.Font = ThemeFont.SystemFontOfSizeThin(11);
            NSUrl url=null;
            NSRange nsRange=new NSRange(0,0);
            
            var linkUrl = string.Empty;
            foreach (var node in nodes)
            {
	            if (node.Key.IsNotEmpty())
	            {
		            // "detail" maps to the not-found FAQ URL; other keys leave linkUrl unchanged.
		            switch (node.Key.ToLower())
		            {
			            case "detail":  linkUrl = AirSetting.UrlNotFoundNearbyFAQ; break;
			            default:break;
		            }

		            linkUrl = WebHelper.Share.AppendBasicInfoToUrl(linkUrl);
		            // The clickable NSUrl is built from the domain-checked string. node.Url below
		            // keeps the string without that check, and the click handler opens that stored
		            // string.
		            url = new NSUrl(linkUrl.CheckDomain());
		            // A node's span is its Location plus its Value length. For example, Location
		            // 30 with Value "details" covers characters 30–36.
		            nsRange = new NSRange((nint)node.Location,(nint)node.Value.Length);
		            node.Url = linkUrl;
		            txtView.TextStorage.AddAttribute(NSStringAttributeKey.Link,url,nsRange);
		            txtView.TextStorage.AddAttribute(NSStringAttributeKey.ForegroundColor,ThemeColor.LinkUrlColor,nsRange);
	            }
            }
            txtView.SetLinkTextForeColor( ThemeColor.LinkUrlColor);
            // The delegate receives the nodes so that a link click can be reported as the matching
            // AttributeNode.
            var txtNotFoundNearbyDelegate = new TBTextViewDelegate(txtView, true)
            {
	            AttributeNodes = nodes
            };
			txtNotFoundNearbyDelegate.CustomLinkAction -= txtNotFoundNearby_CustomLinkAction;
			txtNotFoundNearbyDelegate.CustomLinkAction += txtNotFoundNearby_CustomLinkAction;
        }

        /// <summary>
        /// Handles a click on a link in the tip. The sender must be an AttributeNode; for "detail"
        /// an analytics event is recorded and node.Url is opened.
        /// </summary>
        private void txtNotFoundNearby_CustomLinkAction(object sender, EventArgs e)
        {
	        if (sender.IsEqualOrSubclassOf<AttributeNode>())
	        {
		        var node = sender.ToObject<AttributeNode>();
		        switch (node.Key)
		        {
			        case "detail":
				        TDConnector.Shares.Collect(null, AirModelKey.FileTransfer, AirModelKey.ClickNotScanDeviceDetail);
						AirHelper.OpenUrl(node.Url);
				        break;
		        }
	        }
        }

        /// <summary>
        /// Restyles an NSButton's title and can optionally resize the button to fit the text and
        /// center it horizontally in its superview.
        /// </summary>
        void setButtonAttribute(NSButton button, string title, NSColor color, bool resize = false, bool center = false, float splitWidth = 20)
		{
			// An empty or null title keeps the current one, so the call can recolor or resize
			// without renaming.
			if (title.IsNotEmpty())
				button.Title = title;
			var temp = new NSMutableAttributedString(button.AttributedTitle);
			// The color is applied across the whole title; a null color leaves the existing
			// attributes as they are.
			if (color != null) temp.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(0, button.Title.Length));
			button.AttributedTitle = temp;
			// The new width is the text width truncated to an integer plus splitWidth. For
			// example, 57.6 with the default 20 gives 77; the height is kept.
			if (resize) button.SetFrameSize(new CGSize((int)temp.Size.Width + splitWidth, button.Frame.Height));
			// Centers horizontally using the already-resized width. For example, a 77-wide button
			// in a 300-wide superview gets x = 111.5 before ToInt, and y is unchanged.
			if (center) button.SetFrameOrigin((new CGPoint((button.Superview.Frame.Width - button.Frame.Width) / 2, button.Frame.Y)).ToInt());
			temp.Dispose();
		}
    }
}
