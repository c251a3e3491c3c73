/*
 * Shows a sheet that lists the user's devices that count toward the device limit as checkboxes,
 * and lets them unbind enough devices to get back under the maximum or go to the upgrade page. The
 * parameterless constructor subscribes to the shared socket's callback, and AwakeFromNib styles
 * the controls, builds the device list, wires the buttons and sets the texts. Done checks how many
 * devices are selected, then on a worker thread sends an encrypted request. On success it prunes
 * the socket's device list, closes the sheet and raises DeviceChanged. Most UI helpers re-post
 * themselves to the main thread.
 */
using System;
using System.Threading;
using CoreGraphics;
using Foundation;
using AppKit;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
	[Register ("UnbindDeviceController")]
    public class UnbindDeviceController : NSWindowController
    {
		/// <summary>
		/// Shared socket that holds the user, the device list and the callback event; only the
		/// parameterless constructor assigns it.
		/// </summary>
		AirSocket _socket;
		public UnbindDeviceController(IntPtr handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public UnbindDeviceController (NSCoder coder) : base (coder)
        {
        }

		/// <summary>
		/// Loads the "UnbindDevice" nib and subscribes to socket events; close removes this
		/// subscription.
		/// </summary>
		public UnbindDeviceController () : base ("UnbindDevice")
		{
			_socket = AirSocket.Shares;
			_socket.CallBack += socket_CallBack;
		}

		/// <summary>
		/// Re-applies the texts and the label and scroll view layout, for example after the account
		/// type or the maximum device count changes.
		/// </summary>
		public void Refresh(){
			initControlTexts();
		}

		void socket_CallBack (object sender, AirEventArgs e)
		{
			// Socket events can arrive on any thread, so the handler re-posts itself to the main
			// thread and returns; everything below runs only on the main thread.
			if(!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(
					delegate
					{
						socket_CallBack(sender,e);
					});
				return;
			}

			// Every checkbox row is removed first; if the socket says the user is no longer above
			// the limit, the sheet closes, otherwise the rows are rebuilt from the current list.
			if(e.Type == AirMsgType.DeviceChanged){
				foreach (NSView item in viewDevices.Subviews)
				{
					item.RemoveFromSuperview();
				}

				if(!_socket.IsGreaterthanMaxDeviceCount)
				{
					close();
					return;
				}

				loadDevices();
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// Setup exceptions are logged as warnings and not rethrown, so the sheet can still
			// show partly set up; initControls also builds the device list before the actions and
			// texts are set.
			try
            {
				initControls();
				initControlActions();
				initControlTexts();
			}
            catch (Exception ex)
            {
				Log.Warning(ex, "UnbindDeviceController.AwakeFromNib");
			}
		}

		public new UnbindDevice Window {
			get { return (UnbindDevice)base.Window; }
		}

		/// <summary>
		/// 初始化控件名称
		/// </summary>
		void initControlTexts(){

			// Free accounts get the premium wording and image, other accounts get the add-devices
			// wording; both guide texts put MaxUserDeviceCount into the format string.
			if(_socket.User.IsFree){
				lblTitle.StringValue = "UnbindDeviceForFree_Title_Text".LocalString();
				imgUpgrade.Image = NSImage_Extension.LocalImage("ic_premium");
				btnUpgrade.Title = "Transfer_Upgrade_Button".LocalString();

				lblGuid.StringValue = string.Format("UnbindDevice_GuidForFree_Text".LocalString(),_socket.User.MaxUserDeviceCount);
			}else{
				lblTitle.StringValue = "UnbindDevice_Title_Text".LocalString();
				imgUpgrade.Image = NSImage_Extension.LocalImage("pic_add_devices");
				btnUpgrade.Title = "UnbindDevice_Upgrade_Button".LocalString();

				lblGuid.StringValue = string.Format("UnbindDevice_Guid_Text".LocalString(),_socket.User.MaxUserDeviceCount);
			}

			lblGuid.TextColor = ThemeColor.BlackTextColor;
			lblGuid.Font = ThemeFont.SystemFontOfSizeThin(13f);

			var btnbounds = btnUpgrade.Bounds;

			// When the title is wider than the button, the width becomes title width + 15 and the
			// button is centred on the image: image left 100 and width 60 give centre 130, so a
			// 95-wide button starts at x 82.5 before ToInt.
			if(btnUpgrade.AttributedTitle.Size.Width>btnbounds.Width)
			{
				btnUpgrade.SetFrameSize((new CGSize(btnUpgrade.AttributedTitle.Size.Width+15, btnbounds.Height)).ToInt());

				var x = imgUpgrade.Frame.Left+imgUpgrade.Bounds.Width/2;
				btnUpgrade.SetFrameOrigin(new CGPoint(x-btnUpgrade.Bounds.Width/2,btnUpgrade.Frame.Y).ToInt());
			}


			btnDoing.Title = "Verify_Done_Button".LocalString();

			lblDeviceTitle.StringValue = string.Format("UnbindDevice_SelectedDevice_Text".LocalString(), _socket.User.MaxUserDeviceCount);

			// Measures the wrapped height of the title within the label width minus 5, then pins
			// the label 10 points below the top of the background view, since AppKit origins are
			// bottom-left.
			var size = lblDeviceTitle.AttributedStringValue.BoundingRectWithSize(new CGSize(lblDeviceTitle.Frame.Width-5, 100), NSStringDrawingOptions.UsesLineFragmentOrigin);

			lblDeviceTitle.SetFrameSize(new CoreGraphics.CGSize(lblDeviceTitle.Frame.Width,size.Height));
			lblDeviceTitle.SetFrameOrigin(new CoreGraphics.CGPoint(lblDeviceTitle.Frame.Left,viewBackgroud.Frame.Height-lblDeviceTitle.Frame.Height-10));

			// The scroll view fills the gap from the split line up to 10 points below the title
			// label: label Y 200 and line Y 40 give a height of 150 starting at 40.
			var lineTop = lblDeviceTitle.Frame.Top-lineSplit.Frame.Top-10;
			scrviewDevices.SetFrameSize(new CoreGraphics.CGSize(scrviewDevices.Frame.Width,lineTop));
			scrviewDevices.SetFrameOrigin(new CoreGraphics.CGPoint(scrviewDevices.Frame.Left,lineSplit.Frame.Top));

		}

		void close(){
			// Unsubscribing before ending the sheet stops later DeviceChanged events from
			// rebuilding rows on this controller.
			if(!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(
					delegate
					{
						close();
					});
				return;
			}

			_socket.CallBack -= socket_CallBack;
			AppDelegate.Share.EndSheet(Window);
		}

		/// <summary>
		/// 初始化控件行为
		/// </summary>
		void initControlActions(){
			// Records an analytics event and opens the premium page, passing a reason that depends
			// on whether the account is Free.
			btnUpgrade.Activated += 
				(sender, e) =>
			{
				if(_socket.User.AccountType == AirAccountType.Free){
					TDConnector.Shares.Collect(null,AirModelKey.UnBindDevice,AirModelKey.UpgradeToPowerUsers);
				}else{
					TDConnector.Shares.Collect(null,AirModelKey.UnBindDevice,AirModelKey.UpgradEquipmentNumber);
				}

				if(_socket.User.AccountType == AirAccountType.Free){
					AirHelper.GoGarroVikPremium(AirPayFromType.AdvancedAccountExpiration);
				}else{
					AirHelper.GoGarroVikPremium(AirPayFromType.UpdateUseDeviceCount);
				}
			};

			btnDoing.Activated+= 
				(sender, e) =>{

				TDConnector.Shares.Collect(null,AirModelKey.UnBindDevice,AirModelKey.UnbundingDevices);

				var selDevices = getSelectedDevices(_socket.User.NeedLimitDeviceType);

				var delCount = selDevices.Count;

				// After unbinding, the remaining count must not exceed the maximum: with 5 real
				// devices and a maximum of 3, selecting 1 leaves 4, so the error asks for 2;
				// selecting 2 leaves 3 and the request proceeds.
				if(_socket.RealDeviceCount-delCount>_socket.User.MaxUserDeviceCount){
					showlblError(string.Format("UnbindDevice_SelectedMore_Text".LocalString(),_socket.RealDeviceCount-_socket.User.MaxUserDeviceCount));
					return;
				}

				// The request runs on a named worker thread and locks the checkboxes while it
				// runs; the second delegate hides the progress indicator and re-enables the rows
				// and Done.
				ThreadManager.Shares.Start("dounbinddevice",delegate
					{
						setSelectDeviceState(false);
						showprgDoing();

						// The body is compact JSON {account_id, device_list:[{device_id,
						// device_type}]}. It is encrypted with the key and sent as the q query
						// parameter of a GET.
						var root = new JObject();
						root.Add("account_id",_socket.User.AccountId);
						root.Add("device_list",selDevices);

						var param = root.ToString(Newtonsoft.Json.Formatting.None);

						var qv = string.Format("q={0}",AirHelper.GetEncryptString(param,AirCommon.Get_New_Key));
						var url = string.Format("{0}?{1}",AirSetting.UrlWebUnbind,qv);

						var result = WebHelper.Share.GetString(url);

						// Success needs both a transport result without error and a decrypted
						// reply that passes the status check; either failure shows the same
						// message and keeps the selection.
						if(result.NoError)
						{
							if	(JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(result.ToString(),AirCommon.Get_New_Key)))
							{
								// Unbound IDs are removed from the socket's local list before
								// DeviceChanged is raised, so listeners see the updated list.
								foreach (var item in selDevices)
								{
									var deviceid = item.Value<string>("device_id");
									_socket.UserDevices.RemoveAll(aa=>aa.DeviceID.Compare(deviceid));
								}

								this.close();
								_socket.OnCallBack(AirMsgType.DeviceChanged,_socket.UserDevices);
							}else{
								showlblError("UnbindDevice_Fail_Text".LocalString());
							}


						}else{

							showlblError("UnbindDevice_Fail_Text".LocalString());
						}
					},
					() => {
						hideprgDoing();
						setSelectDeviceState(true);
					}
				);
			};
		}

		/// <summary>
		/// 获取已选择的设备
		/// </summary>
		/// <returns>The selected devices.</returns>
		JArray getSelectedDevices(JsonArray limitDeviceTypes){
			// Walks the checkbox rows and, for each one that is On, splits its "id,type" tag from
			// loadDevices into an object; returns an empty array when nothing is checked.
			var selDevices = new JArray();
			foreach (NSView item in viewDevices.Subviews)
			{
				if(item.IsEqualOrSubclassOf<tbHanderButton>()){
					var ctl = item.ToObject<tbHanderButton>();

					if(ctl.State == NSCellStateValue.On)
					{

						var arr = ctl.TagObject.ToString().Split(',');
						var root = new JObject();

						var deviceid = arr[0];
						var devtype = arr[1].ToInt32();

						root.Add("device_id",deviceid);
						root.Add("device_type",devtype);

						selDevices.Add(root);
					}
				}
			}

			return selDevices;
		}

		/// <summary>
		/// 当选择设备
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void selectedDevice(object sender, EventArgs e)
		{
			// Runs on every checkbox toggle: the error stays visible while too few devices are
			// selected and is hidden once the selection is enough.
			var selDevices = getSelectedDevices(_socket.User.NeedLimitDeviceType);

			var delCount = selDevices.Count;
			if(_socket.RealDeviceCount-delCount>_socket.User.MaxUserDeviceCount){
				showlblError(string.Format("UnbindDevice_SelectedMore_Text".LocalString(),_socket.RealDeviceCount-_socket.User.MaxUserDeviceCount));
				return;
			}

			lblError.Hidden = true;
		}

		/// <summary>
		/// 设置设备选择状态
		/// </summary>
		/// <param name="state">If set to <c>true</c> state.</param>
		void setSelectDeviceState(bool state){
			// Enables or disables every checkbox row and the Done button together, so the
			// selection cannot change while a request is in flight.
			if(!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(
					delegate
					{
						setSelectDeviceState(state);
					});
				return;
			}

			foreach (NSView item in viewDevices.Subviews)
			{
				if(item.IsEqualOrSubclassOf<tbHanderButton>()){
					item.ToObject<tbHanderButton>().Enabled = state;
				}
			}

			btnDoing.Enabled = state;
		}

		/// <summary>
		/// Shows the LBL error.
		/// </summary>
		/// <param name="text">Text.</param>
		void showlblError(string text){
			if(!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(
					delegate
					{
						showlblError(text);
					});
				return;
			}

			lblError.Hidden = false;
			lblError.StringValue = text;
		}

		void hidelblError(){
			lblError.Hidden = true;
		}

		void showprgDoing(){
			if(!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(
					delegate
					{
						showprgDoing();
					});
				return;
			}

			prgDoing.Hidden = false;
			prgDoing.StartAnimation(this);
		}

		void hideprgDoing(){
			if(!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(
					delegate
					{
						hideprgDoing();
					});
				return;
			}

			prgDoing.Hidden = true;
			prgDoing.StopAnimation(null);

		}

		/// <summary>
		/// 初始化控件
		/// </summary>
		void initControls(){

			// Both buttons get the same green style, then the backgrounds are set and the device
			// list is built.
			lblError.TextColor = ThemeColor.Red;

			((tbButton)btnUpgrade).SetStyle(true,"3,3,3,3",
								 ThemeColor.White,
								 ThemeColor.DarkGray,
								 true,
								 ResourcesHelper.GetImage("Button_Normal_Green.png"),
								 ResourcesHelper.GetImage("Button_Normal_Green.png"),
								 ResourcesHelper.GetImage("Button_Alternate_Green.png")
				               );

			((tbButton)btnDoing).SetStyle(true,"3,3,3,3",
								 ThemeColor.White,
								 ThemeColor.DarkGray,
								 true,
					             ResourcesHelper.GetImage("Button_Normal_Green.png"),
				              ResourcesHelper.GetImage("Button_Normal_Green.png"),
				              ResourcesHelper.GetImage("Button_Alternate_Green.png")
				            );

			viewBackgroud.ToObject<WhiteView>().BackgroundColor = ThemeColor.WhiteSmoke;
			scrDevices.ToObject<NSClipView>().BackgroundColor = ThemeColor.WhiteSmoke;

			loadDevices();
		}

		/// <summary>
		/// 加载设备列表
		/// </summary>
		void loadDevices(){

			// Rows are 18 high on a 28 pitch. When they are shorter than the view, the start moves
			// up so they sit at the top: view 200 and 4 devices give 112, so y = 98 and the rows
			// sit at 98, 126, 154 and 182.
			nfloat y = 10;
			nfloat h = 18;

			var viewFrame = viewDevices.Frame;
			var devicesHeight = _socket.RealDeviceCount*28f;	//所有设备需要的长度

			nfloat itemWidth = 0;

			//设备长度小于可视长度，则把空白填在上面
			if(devicesHeight<viewFrame.Height)
			{
				y = viewFrame.Height-devicesHeight +10;
			}

			// Loops over DeviceCount entries but skips devices that do not count toward the limit,
			// while the height above uses RealDeviceCount.
			for (int i = 0; i < _socket.DeviceCount; i++)
			{
				var dev = _socket.UserDevices[i];
				if(!dev.IsLimitiDevice())continue;

				var button = new tbHanderButton()
				{
					TagObject = string.Format("{0},{1}",dev.DeviceID,(int)dev.DeviceType)
				};

				button.SetButtonType(NSButtonType.Switch);
				button.Title = string.Format(" {0}",dev.Name);
				button.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
				button.AlternateImage = NSImage_Extension.LocalImage("Check_box_alternate_b");
				button.Image = NSImage_Extension.LocalImage("Check_box_b");
				// Removing before adding keeps exactly one handler on the button.
				button.Activated -= selectedDevice;
				button.Activated += selectedDevice;
				viewDevices.AddSubview(button);
				button.SizeToFit();
				// Clamps the width between 120 and the view width minus 20: in a 300-wide view, 90
				// becomes 120, 250 stays 250 and 400 becomes 280.
				itemWidth = button.Frame.Width<120?120:(button.Frame.Width>(viewFrame.Width-20) ? (viewFrame.Width-20) : button.Frame.Width);
				button.Frame = new CGRect(0,y,itemWidth,h);

				y+=28;
			}

			// The document view grows to the content height only when the rows overflow; scrolling
			// to the full height then shows the top rows first.
			if(devicesHeight>viewFrame.Height)
			{
				viewFrame.Height=devicesHeight;
				viewDevices.Frame = viewFrame;
			}

			scrDevices.ToObject<NSClipView>().DocumentView.Frame = viewFrame;
			scrDevices.ToObject<NSClipView>().ScrollPoint(new CGPoint(0, viewFrame.Height));
		}

		[Outlet]
		NSButton btnDoing { get; set; }

		[Outlet]
		NSButton btnUpgrade { get; set; }

		[Outlet]
		NSImageView imgUpgrade { get; set; }

		[Outlet]
		NSTextField lblDeviceTitle { get; set; }

		[Outlet]
		NSTextField lblError { get; set; }

		[Outlet]
		NSTextField lblGuid { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		tbLine lineSplit { get; set; }

		[Outlet]
		NSProgressIndicator prgDoing { get; set; }

		[Outlet]
		NSClipView scrDevices { get; set; }

		[Outlet]
		NSScrollView scrviewDevices { get; set; }

		[Outlet]
		WhiteView viewBackgroud { get; set; }

		[Outlet]
		NSView viewDevices { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and nulls it, so no outlet is disposed twice.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (btnDoing != null) {
				btnDoing.Dispose ();
				btnDoing = null;
			}

			if (btnUpgrade != null) {
				btnUpgrade.Dispose ();
				btnUpgrade = null;
			}

			if (imgUpgrade != null) {
				imgUpgrade.Dispose ();
				imgUpgrade = null;
			}

			if (lblDeviceTitle != null) {
				lblDeviceTitle.Dispose ();
				lblDeviceTitle = null;
			}

			if (lblError != null) {
				lblError.Dispose ();
				lblError = null;
			}

			if (lblGuid != null) {
				lblGuid.Dispose ();
				lblGuid = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (prgDoing != null) {
				prgDoing.Dispose ();
				prgDoing = null;
			}

			if (scrDevices != null) {
				scrDevices.Dispose ();
				scrDevices = null;
			}

			if (scrviewDevices != null) {
				scrviewDevices.Dispose ();
				scrviewDevices = null;
			}

			if (viewBackgroud != null) {
				viewBackgroud.Dispose ();
				viewBackgroud = null;
			}

			if (viewDevices != null) {
				viewDevices.Dispose ();
				viewDevices = null;
			}

			if (lineSplit != null) {
				lineSplit.Dispose ();
				lineSplit = null;
			}
		}
	}
}
