/*
 * Hosts a web page that walks the user through starting mirroring on an Android device without
 * root, and keeps that page in step with the devices on USB. After the page finishes loading, a
 * timer polls the system profiler and a bundled adb script. refreshDevices compares each result
 * with the cached unRootDevices list and sends only the differences to the page's PC_API function.
 * Page callbacks, the Retry button and Run start a background job under the ThreadManager key
 * _startRootKey, which reports each step through updateWebScript. _current, _updateState and the
 * device cache are shared by the main thread, the timer thread and that job; refreshDevices holds
 * _locker while it works.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using SeldeVia;
using AppKit;
using CoreGraphics;
using CoreLocation;
using Foundation;
using MapKit;
using Newtonsoft.Json.Linq;
using Serilog;
using WebKit;
using JsonConverter = Newtonsoft.Json.JsonConverter;

namespace GarroVik
{
	public partial class NonRootController : NSViewController, ICWindow
	{
		/// <summary>
		/// Each constructor calls Initialize, which has an empty body; outlets and handlers are set
		/// up later in AwakeFromNib.
		/// </summary>
		public NonRootController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		/// <summary>
		/// Exported so the native runtime can create the controller when it is unarchived from a
		/// nib.
		/// </summary>
		[Export("initWithCoder:")]
		public NonRootController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		/// <summary>
		/// Loads the controller's view from the nib named "NonRoot" in the main bundle.
		/// </summary>
		public NonRootController() : base("NonRoot", NSBundle.MainBundle)
		{
			Initialize();
		}

		void Initialize()
		{
            
		}

		//strongly typed view accessor
		public new NonRoot View
		{
			get
			{
				return (NonRoot)base.View;
			}
		}

		/// <summary>
		/// One cached USB serial with its display name. IsAuthorised is taken from the adb
		/// authorised list when addDevices creates the entry, and later refreshes that find the
		/// same ID leave the entry unchanged.
		/// </summary>
		private class Device
		{
			public string ID { get; set; }
			public string Name { get; set; }
			public bool IsAuthorised { get; set; }

			public Device(string id, string name, bool isAuthorised)
			{
				ID = id;
				Name = name;
				IsAuthorised = isAuthorised;
			}
		}

		/// <summary>
		/// The device the page is working on. An empty DeviceId means no device is selected, and
		/// updateWebScript(Initital) resets it to that state.
		/// </summary>
		private class NoRootMember
		{
			public string DeviceId { get; set; } = "";
			public string DeviceName { get; set; } = "";
			public int LocalPort { get; set; }
			public int GlobalPort { get; set; }
			public bool UseStream { get; set; } = true;

			public bool FromAirMirror { get; set; }

			/// <summary>
			/// Only DeviceId is tested, so a member with a name or ports but no ID still counts as
			/// empty.
			/// </summary>
			public bool IsEmpty()
			{
				return DeviceId.IsEmpty();
			}

			public void SetValue(string sn, string name, bool useStream, int localPort, int globalPort, bool fromAirMirror)
			{
				DeviceId = sn;
				DeviceName = name;
				UseStream = useStream;
				LocalPort = localPort;
				GlobalPort = globalPort;
				FromAirMirror = fromAirMirror;
			}

			/// <summary>
			/// Restores the same defaults as the property initializers, including UseStream true.
			/// </summary>
			public void SetEmpty()
			{
				DeviceId = "";
				DeviceName = "";
				LocalPort = 0;
				GlobalPort = 0;
				UseStream = true;
				FromAirMirror = false;
			}
		}

		/// <summary>
		/// Sent to the page as the integer "state" field. The negative members are error states,
		/// and the members after Initital count up from 1, so ConnectDevice is 2 and Success is 3.
		/// </summary>
		private enum NonRootStatusEnum
		{
			NotOpenUSBDebug = -1,
			Failure = -2,
			NotInstallApp = -4,
			None = 0,
			Initital = 1,
			ConnectDevice,
			Success,
		}

		/// <summary>
		/// The last state pushed to the page. It starts at None (0) and is read by refreshDevices,
		/// Run and the start job to decide whether to go on.
		/// </summary>
		NonRootStatusEnum _updateState;

		/// <summary>
		/// _isDisposed is set first so that a tick already running does not restart the timer in
		/// its finally block, and the Elapsed handler is detached so later ticks no longer reach
		/// this controller.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			_isDisposed = true;
			if (_timer != null)
			{
				_timer.Elapsed -= timer_Elapsed;
			}

			if (_lstUnRootDevices != null)
			{
				_lstUnRootDevices.Clear();
			}

			_lstUnRootDevices = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// The order matters. initControls installs the frame-load delegate and creates the timer
		/// before initWebView triggers the first load, so the load events of that first request
		/// reach the handlers.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				initControlActions();
				initControls();
				initWebView();
			}
		}
		bool _activated = true;
		/// <summary>
		/// Active and Deactivate use this to start or stop polling; timer_Elapsed reads the backing
		/// field directly.
		/// </summary>
		bool isActivated
		{
			get
			{
				return _activated;
			}
			set
			{
				_activated = value;
				if (_timer != null)
				{
					if (value)
					{
						_timer.Start();
						_timer.Enabled = true;
					}
					else
					{
						_timer.Stop();
						_timer.Enabled = false;
					}
				}
			}
		}

		private bool _isDisposed;

		/// <summary>
		/// The interval is 5 ms, but timer_Elapsed stops the timer while it works and restarts it
		/// afterwards, so ticks never overlap. System.Timers.Timer raises Elapsed on a thread-pool
		/// thread, which is why web script calls are marshalled to the main thread.
		/// </summary>
		System.Timers.Timer _timer;

		/// <summary>
		/// Centres the label in its superview using the measured text width, then places the Retry
		/// button 15 points to the right of the label. For example, with a superview 400 wide and
		/// text 120 wide, the label's x is 140 and the button's x is 140 plus the label width plus
		/// 15.
		/// </summary>
		private void setlblPromptStringValue(string value)
		{
			CGRect rect = lblPrompt.Superview.Frame;
			CGSize sz = CGSize.Empty;
			lblPrompt.StringValue = value;
			sz = lblPrompt.AttributedStringValue.Size;
			lblPrompt.SizeToFit();
			lblPrompt.SetFrameOrigin(new CGPoint((rect.Width - sz.Width) / 2, lblPrompt.Frame.Top).ToInt());
			btnRetry.SetFrameOrigin(new CGPoint(lblPrompt.Frame.Left + lblPrompt.Frame.Width + 15, btnRetry.Frame.Top));
		}

		/// <summary>
		/// Sizes the button to its title and anchors it after the label again, so it must run after
		/// the label text is set for the position to be right.
		/// </summary>
		private void setbtnRetryTitle(string value)
		{
			CGSize sz = CGSize.Empty;
			btnRetry.Title = value;
			sz = btnRetry.AttributedTitle.Size;
			btnRetry.SetFrameSize(new CGSize(sz.Width, sz.Height));
			btnRetry.SetFrameOrigin(new CGPoint(lblPrompt.Frame.Left + lblPrompt.Frame.Width + 15, btnRetry.Frame.Top));
		}

		private void initControlActions()
		{
			btnRetry.Activated += btnRetry_Action;
		}

		/// <summary>
		/// Reloading fires the provisional-load handler, which switches the prompt back to the
		/// loading message.
		/// </summary>
		void btnRetry_Action(object sender, EventArgs e)
		{
			loadUrl();
		}

		/// <summary>
		/// The prompt stays visible and the web view hidden until OnFinishedLoad. The timer is
		/// created here but only started when the page finishes loading. If an exception is logged
		/// here, _timer can stay null, and isActivated and Dispose check for that.
		/// </summary>
		private void initControls()
		{
			try
			{
				using (var pool = new NSAutoreleasePool())
				{
					var flDelegate = new tbWebFrameLoadDelegateForFeedback(false);
					webViewSOS.FrameLoadDelegate = flDelegate;
					flDelegate.OnProvisionalLoad += flDelegate_OnProvisionalLoad;
					flDelegate.OnFinishedLoad += flDelegate_OnFinishedLoad;
					flDelegate.OnFailedProvisionalLoad += flDelegate_OnFailedProvisionalLoad;

					((tbFlatButton)btnRetry).SetStyle(ThemeColor.BlueColor, ThemeColor.BlueColor, false, true, true);
				}

				btnRetry.Hidden = true;
				viewPrompt.Hidden = false;
				webViewSOS.Hidden = true;

				lblPrompt.TextColor = ThemeColor.GrayTextColor;

                USBDetector.Instance.Begin();
				_timer = new System.Timers.Timer(5);
				_timer.Elapsed += timer_Elapsed;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "initControls");
			}
		}

        /// <summary>
        /// Runs the bundled getSerials.sh through bash, with the bundled adb path and the state
        /// filter "device", and strips the newlines. getUsbDevices then wraps the result in "|" and
        /// searches it for "|serial|".
        /// </summary>
        private string getAuthorizedSerialNumbers()
        {
            string script_adb = ResourcesHelper.GetFile("Script", "adb");
            string script_getSerials = ResourcesHelper.GetFile("Script", "getSerials.sh");
            string serials = AirHelper.DoTaskAndReturn("/bin/bash", script_getSerials, script_adb, "device");
            return serials.Replace("\n", "");
        }

        /// <summary>
        /// Same script and adb path as getAuthorizedSerialNumbers, but with the "unauthorized"
        /// filter.
        /// </summary>
        private string getUnauthorizedSerialNumbers()
        {
            string script_adb = ResourcesHelper.GetFile("Script", "adb");
            string script_getSerials = ResourcesHelper.GetFile("Script", "getSerials.sh");
            string serials = AirHelper.DoTaskAndReturn("/bin/bash", script_getSerials, script_adb, "unauthorized");
            return serials.Replace("\n", "");
        }

        /// <summary>
        /// Builds a JSON array of id and name for each serial reported by the system profiler.
        /// Entry i of outAuthDevices is the fallback name for serial i. A serial on the adb
        /// authorised list that is not cached, or is cached as unauthorised, has its name queried
        /// from the device. If an exception occurs, the devices collected so far are returned.
        /// </summary>
        private JsonArray getUsbDevices(out string outAuthSerials)
        {
            JsonArray devices = new JsonArray();
            outAuthSerials = "";
            try
            {
                string authserials = getAuthorizedSerialNumbers();
                // For example, an authorised list "A|B" becomes "|A|B|", which contains "|A|" but
                // not "|AB|", so one serial cannot match part of another.
                string autSerialsWithSeparator = "|" + authserials + "|";
                string outAuthDevices = "";
                string serials = AirHelper.GetOSSystem_Profiler(out outAuthDevices);
                string[] lst = serials.Split('|');
                string[] lstExt = outAuthDevices.Split('|');
                // Set before the loop so callers still get the authorised list when the profiler
                // returns nothing.
                outAuthSerials = autSerialsWithSeparator;
                // Empty profiler output gives an empty array, which makes refreshDevices remove
                // every cached device from the page.
                if (serials.IsNotEmpty())
                {
                    for (int i = 0; i < lst.Length; i++)
                    {
                        string sn = lst[i];
                        string serialSeparator = "|" + sn + "|";
                        // A cached name is reused, so the device name is queried again only when
                        // authorisation is new.
                        var temp = unRootDevices.Find(aa => aa.ID.Compare(sn));
                        JsonObject device = new JsonObject();
                        string name = temp != null ? temp.Name : "";
                        if (autSerialsWithSeparator.ContainsEx(serialSeparator))
                        {
                            if (temp == null || !temp.IsAuthorised)
                            {
                                name = AirHelper.GetAndDroidName(sn);
                            }
                            if (name.IsEmpty() && i < lstExt.Length)
                            {
                                name = lstExt[i];
                            }
                            device.Add("id", sn);
                            device.Add("name", name);
                            devices.Add(device);
                        }
                        else
                        {
                            if (name.IsEmpty() && i < lstExt.Length)
                            {
                                name = lstExt[i];
                            }
                            device.Add("id", sn);
                            device.Add("name", name);
                            devices.Add(device);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getNonRootDevices");
            }
            return devices;
        }

		/// <summary>
		/// Makes the timer thread and the "Run" job run refreshDevices one at a time.
		/// </summary>
		object _locker = new object();

		/// <summary>
		/// Stops the timer before the slow adb and profiler calls so the 5 ms interval cannot fire
		/// again during them. The finally block restarts it only if the controller is still active
		/// and not disposed, so a Deactivate during a refresh leaves it stopped.
		/// </summary>
		void timer_Elapsed(object sender, EventArgs e)
		{
			_timer.Stop();
			_timer.Enabled = false;

			if (!_activated || _isDisposed)
			{
				return;
			}

			try
			{
				string authDevices = "";
				refreshDevices(out authDevices);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "timer_Elapsed");
			}
			finally
			{
				if (_activated && !_isDisposed)
				{
					_timer.Start();
					_timer.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Created on demand by unRootDevices. Dispose sets it to null, and the getter would create
		/// a new empty list afterwards.
		/// </summary>
		List<Device> _lstUnRootDevices;

		public AirDevice CurrentDevice
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}

		public string Url
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}

		private List<Device> unRootDevices
		{
			get
			{
				if (_lstUnRootDevices == null)
				{
					_lstUnRootDevices = new List<Device>();
				}
				return _lstUnRootDevices;
			}
		}

		/// <summary>
		/// Adds to the cache and sends to the page only the IDs not already cached, and records
		/// whether each new one is authorised. For example, with [A] cached and [A, B] coming in,
		/// only B is sent as "addDevices".
		/// </summary>
		void addDevices(JsonArray devices, string authserials)
		{
			JsonArray adds = new JsonArray();
			foreach (IJsonType device in devices)
			{
                var jobj = device.ToObject<JsonObject>();
				var deviceId = jobj.GetString("id");
				var deviceName = jobj.GetString("name");
				var sn = "|" + deviceId + "|";
				if (!unRootDevices.Exists(aa => aa.ID.Compare(deviceId)))
				{
					adds.Add(device);
					unRootDevices.Add(new Device(deviceId, deviceName, authserials.ContainsEx(sn)));
				}
			}
			if (adds.Count > 0)
			{
				JsonObject props = new JsonObject();
				props.Add("devices", adds);
				string json = JsonParser.SaveString(props);
				webViewCallWebScript("addDevices", json);
			}
		}

		/// <summary>
		/// Collects the cached IDs that are absent from the new array, drops them from the cache
		/// and sends their IDs as "removeDevices". For example, with [A, B] cached and [A] coming
		/// in, the page receives {"ids":["B"]}.
		/// </summary>
		void removeDevices(JsonArray devices, string authserials)
		{
			List<string> lstRemoves = new List<string>();
			foreach (Device dev in unRootDevices)
			{
				bool isMatch = false;
				foreach (IJsonType dev2 in devices)
				{
                    var jobj = dev2.ToObject<JsonObject>();
					var deviceId = jobj.GetString("id");
					var deviceName = jobj.GetString("name");
					if (dev.ID.Compare(deviceId))
					{
						isMatch = true;
						break;
					}
				}
				if (!isMatch)
				{
					lstRemoves.Add(dev.ID);
				}
			}
			if (lstRemoves.Count > 0)
			{
				unRootDevices.RemoveAll(aa => lstRemoves.Exists(bb => bb.Compare(aa.ID)));

				var ids = new JArray();
				foreach (var id in lstRemoves)
				{
					ids.Add(id);
				}
				JObject props = new JObject();
				props.Add("ids", ids);
				string json = props.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[0]);
				webViewCallWebScript("removeDevices", json);
			}
		}

		/// <summary>
		/// Holds the serialized device array from the last refresh that changed anything, and is
		/// compared as a string on the next tick.
		/// </summary>
		string _authserials = "";

		/// <summary>
		/// Does nothing while inactive. The page is updated only when the serialized device list
		/// changed or the state is NotOpenUSBDebug. The second case re-checks a device waiting for
		/// USB debugging approval on every tick, because approving it need not change the id and
		/// name list. Once that device's serial is on the authorised list, the start job runs again
		/// with isAuth true.
		/// </summary>
		void refreshDevices(out string authDevices)
		{
			authDevices = "";
			if (!_activated)
			{
				return;
			}
			lock (_locker)
			{
				try
				{
					JsonArray devices = getUsbDevices(out authDevices);
					var json = JsonParser.SaveString(devices);
					if (!_authserials.Compare(json) || _updateState == NonRootStatusEnum.NotOpenUSBDebug)
					{
						_authserials = json;
						removeDevices(devices, authDevices);
						addDevices(devices, authDevices);
						if (!_current.IsEmpty())
						{
							switch (_updateState)
							{
								case NonRootStatusEnum.NotOpenUSBDebug:
									if (authDevices.IsNotEmpty())
									{
										string sn = "|" + _current.DeviceId + "|";
										if (authDevices.ContainsEx(sn))
										{
											startAirMirrorWithoutRootThread(_current.DeviceId, _current.DeviceName, true, _current.FromAirMirror, _current.LocalPort, _current.GlobalPort, _current.UseStream);
										}
									}
									break;
								default:
									break;
							}
						}
						else
						{
							// With no device selected, the page goes back to its initial screen
							// when the cache is empty or the page is already in the initial state.
							if (unRootDevices.Count == 0 || _updateState == NonRootStatusEnum.Initital)
							{
								updateWebScript(NonRootStatusEnum.Initital, "refreshDevices");
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "refreshDevices");
				}
				Log.Debug("refreshDevices end");
			}
		}

		/// <summary>
		/// _startRootKey names the start job in ThreadManager. updateWebScript aborts the jobs
		/// under both keys. _moduleName prefixes page methods, so "addDevices" is sent as
		/// "NonRoot_addDevices".
		/// </summary>
		NoRootMember _current = new NoRootMember();
		const string _isFinishRootKey = "StartAirMirror";
		const string _startRootKey = "startAirMirrorWithoutRootThread";
		const string _moduleName = "NonRoot_";

		/// <summary>
		/// Only one start job runs at a time. While one is alive, a new request is dropped and
		/// _current is left unchanged. _current is set before the job starts so that its state
		/// checks, and refreshDevices, see the target device. Each state the job pushes is guarded
		/// by _current.DeviceId matching sn, so a job for a device the user has moved away from
		/// does not overwrite the page.
		/// </summary>
		void startAirMirrorWithoutRootThread(string sn, string name, bool isAuth, bool fromMirror = false, int localPort = 0, int globalPort = 0, bool useStream = false)
		{
			string moduleName = _startRootKey;
			string deviceName = name;

			if (ThreadManager.Shares.IsAlive(_startRootKey))
			{
				Log.Information("startAirMirrorWithoutRootThread is alive");
				return;
			}

			_current.SetValue(sn, name, useStream, localPort, globalPort, fromMirror);
			ThreadManager.Shares.Add(_startRootKey,
									  delegate ()
									  {
										  // A name from the mirror caller is kept; otherwise the
										  // device is asked for it, and the passed name is the
										  // fallback.
										  deviceName = fromMirror ? name : AirHelper.GetAndDroidName(sn);
										  if (deviceName.IsEmpty())
										  {
											  deviceName = name;
										  }
										  if (_current.DeviceId.Compare(sn))
										  {
                                              updateWebScript(NonRootStatusEnum.ConnectDevice, _startRootKey, sn, deviceName);
										  }
										  AirHelper.KillAirMirrorService(sn);
										  AirHelper.KillStreamMirrorService(sn);
										  // Blocks for about one second after killing the running
										  // services, before they are started again.
										  SpinWait.SpinUntil(() => false, 1000);
										  Log.Information("startAirMirrorWithoutRoot->{0},isAuth={1},useStream={2},localPort={3},globalPort={4},sn={5}", name, isAuth, useStream, localPort, globalPort, sn);
										  if (isAuth)
										  {
											  // Status 1 starts the services and status 0 reports
											  // NotInstallApp; any other value pushes no state.
											  int appstatus = AirHelper.DeviceExistsApp(AirHelper.GarroVikSku, sn);
											  if (appstatus == 1)
											  {
												  #region install GarroVik
												  // Goes on only if no other state has been pushed
												  // since ConnectDevice and the device is still the
												  // current one.
												  if (_updateState == NonRootStatusEnum.ConnectDevice && _current.DeviceId.Compare(sn))
												  {
													  bool isAndroid8xSign = AirHelper.IsAndDroid8x(sn);
													  bool streamroot = false;
													  bool vncroot = false;
                                                      bool isEqualOrGreater30271 = AirHelper.GetGarroVikVersion(sn).IsEqualOrGreater30271();
													  // With useStream on a version that supports it, the
													  // stream service starts before the VNC service.
													  // Otherwise VNC starts first and stream follows when
													  // supported. The result counts as Success if either
													  // one started.
													  if (useStream && isEqualOrGreater30271)
													  {
                                                          streamroot = AirHelper.StartStreamMirrorWithoutRoot(sn, isAndroid8xSign, deviceName);
                                                          vncroot = AirHelper.StartAirMirrorWithoutRoot(sn, isAndroid8xSign, 0, 0, deviceName);
													  }
													  else
													  {
                                                          vncroot = AirHelper.StartAirMirrorWithoutRoot(sn, isAndroid8xSign, 0, 0, deviceName);
														  if (isEqualOrGreater30271)
														  {
                                                              streamroot = AirHelper.StartStreamMirrorWithoutRoot(sn, isAndroid8xSign, deviceName);
														  }
													  }
													  Log.Information("startAirMirrorWithoutRootThread->deviceName:{2},streamroot:{0},vncroot:{1}", streamroot, vncroot, deviceName);
													  if (_current.DeviceId.Compare(sn))
													  {
														  if (streamroot || vncroot)
														  {
															  updateWebScript(NonRootStatusEnum.Success, moduleName, sn, deviceName);
														  }
														  else
														  {
                                                              updateWebScript(NonRootStatusEnum.Failure, moduleName, sn, deviceName);
														  }
													  }
												  }
												  #endregion
											  }
											  else if (appstatus == 0)
											  {
												  if (_current.DeviceId.Compare(sn))
												  {
													  updateWebScript(NonRootStatusEnum.NotInstallApp, moduleName, sn, deviceName);
												  }
											  }
										  }
										  else
										  {
											  if (_current.DeviceId.Compare(sn))
											  {
												  updateWebScript(NonRootStatusEnum.NotOpenUSBDebug, moduleName, sn, deviceName);
											  }
										  }
									  },
									  () => afterNonRoot(deviceName)
									  );
		}

		private void afterNonRoot(string deviceName)
		{
			Log.Information("afterRoot->{0}", deviceName);
		}

		/// <summary>
		/// Builds compact JSON from account and environment fields with a millisecond timestamp and
		/// encrypts it. It then places the result and the lowercase language into the
		/// AirSetting.UrlNonRootHelper format, adds basic info through WebHelper, and loads it in
		/// the main frame.
		/// </summary>
		private void loadUrl()
		{
			JObject md = new JObject();
			md.Add("account_id", AirSocket.Shares.User.AccountId);
			md.Add("device_id", AirSocket.Shares.User.DeviceID);
			md.Add("mac", Common.GetMacAddress());
			md.Add("language", AirConfig.Share.CLanguageName);
			md.Add("app_ver", Common.GetSoftVersion());
			md.Add("os_ver", Common.GetMacOSVersion());
			md.Add("device_type", AirHelper.Device_Type);
			md.Add("country", AirSocket.Shares.User.Country);
			md.Add("email", AirSocket.Shares.User.Account);
			md.Add("timestamp", DateTimeHelper.CurrentUnixMilliseconds);
			string json = md.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[0]);
			json = AirHelper.GetEncryptString(json, AirCommon.Get_New_Key);
			string url = string.Format(AirSetting.UrlNonRootHelper, AirConfig.Share.CLanguageName.ToLower(), json);
			url = WebHelper.Share.AppendBasicInfoToUrl(url.CheckDomain(), true, true);
			webViewSOS.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(url)));
		}

		/// <summary>
		/// Shows the warning prompt with Retry. The label text is set before the button title
		/// because the button is positioned from the label's frame.
		/// </summary>
		private void flDelegate_OnFailedProvisionalLoad(object sender, EventArgs e)
		{
			try
			{
				webViewSOS.Hidden = true;
				viewPrompt.Hidden = false;
				btnRetry.Hidden = false;
				imgIcon.Image = ResourcesHelper.GetImage("warn.png");
				setlblPromptStringValue(ResourcesHelper.GetString("Feedback_LoadFail"));
				setbtnRetryTitle(ResourcesHelper.GetString("Common_Retry"));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FeedbackController.flDelegate_OnFailedProvisionalLoad");
			}
		}

		/// <summary>
		/// Each handler is removed before it is added, so calling this again does not subscribe it
		/// twice; the first page load follows.
		/// </summary>
		private void initWebView()
		{
			try
			{
				TBWebView wv = webViewSOS.ToObject<TBWebView>();
				wv.TriggerPageLoadedEventHandler -= triggerPageLoaded;
				wv.TriggerPageLoadedEventHandler += triggerPageLoaded;
				wv.NonRootActiveHandler -= nonRootActiveHandler;
				wv.NonRootActiveHandler += nonRootActiveHandler;
				wv.TriggerActiveHandler -= triggerActiveHandler;
				wv.TriggerActiveHandler += triggerActiveHandler;
				wv.TriggerNavigatingEventHandler -= triggerNavigatingEventHandler;
				wv.TriggerNavigatingEventHandler += triggerNavigatingEventHandler;
				loadUrl();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Feedback.initWebView");
			}
		}

		/// <summary>
		/// On the first load, sends "initEnv" with the "Common_" prefix instead of "NonRoot_",
		/// passing the language and zeros for isBiz and deviceCount.
		/// </summary>
		private void triggerPageLoaded(PageLoadedEventArgs args)
		{
			if (args.IsInit)
			{
				JObject p = new JObject();
				p.Add("isBiz", 0);
				p.Add("lang", AirConfig.Share.CLanguageName.ToLower());
				p.Add("deviceCount", 0);
				webViewCallWebScript("initEnv", p.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[0]), "Common_");
			}
		}

		private void triggerActiveHandler(string operation, JToken args)
		{
			if (operation.Compare("17"))
			{
				AppDelegate.Share.ShowFeedback();
			}
		}

		/// <summary>
		/// Handles page commands by their string code. "1" removes the current device and resets
		/// the page, which clears _current. "4" records an analytics event based on login state,
		/// and "2" kills adb; both then start the job for the device named in args, with
		/// authorisation taken from the cache. "5" only resets the page.
		/// </summary>
		private void nonRootActiveHandler(string operation, JToken args)
		{
			if (operation.Compare("1"))
			{
                removeDevices(_current.DeviceId);
				updateWebScript(NonRootStatusEnum.Initital, "nonRootActiveHandler");
			}
			else if (operation.Compare("4") || operation.Compare("2"))
			{
				if (operation.Compare("4"))
				{
					if (AirSocket.Shares.IsNotAccountLogin)
					{
						TDConnector.Shares.Collect(null, AirModelKey.AirMirror, AirModelKey.StartDeviceNonRootNoLogin);
					}
					else
					{
						TDConnector.Shares.Collect(null, AirModelKey.AirMirror, AirModelKey.StartDeviceNonRootLogin);
					}
				}
				if (operation.Compare("2"))
				{
					AirHelper.KillAdb();
				}
				string sn = (args.ToObject<JObject>().GetValue("deviceId")).ToString();
				string name = (args.ToObject<JObject>().GetValue("deviceName")).ToString();
				var temp = unRootDevices.Find(aa => aa.ID.Compare(sn));
				// A device handed over by Run that matches the current one gets the serial chosen
				// on the page, and the reference is dropped so this happens only once per Run.
				if (_currDevice != null && _currDevice.DeviceID.Compare(_current.DeviceId))
				{
					_currDevice.AirMirror.SerialNumber = sn;
					_currDevice = null;
				}
				// Keeps the ports and FromAirMirror already set by Run; otherwise the defaults are
				// streaming with port 0.
				if (_current.IsEmpty())
				{
					_current.SetValue(sn, name, true, 0, 0, false);
				}
				startAirMirrorWithoutRootThread(sn, name, (temp != null && temp.IsAuthorised), _current.FromAirMirror, _current.LocalPort, _current.GlobalPort, _current.UseStream);
			}
			else if (operation.Compare("5"))
			{
				updateWebScript(NonRootStatusEnum.Initital, "nonRootActiveHandler");
			}
		}

		/// <summary>
		/// Opens the decoded URL through AirHelper and reports its last path segment as the event
		/// id. For example, "a/b/c" reports "c", and a trailing slash reports an empty id.
		/// </summary>
		private void triggerNavigatingEventHandler(string args)
		{
			if (args.IsNotEmpty())
			{
				string url = WebHelper.Share.UrlDecode(args);
				AirHelper.OpenUrl(url, true);
				var arr = url.Split('/');
				var id = arr.Length > 0 ? arr[arr.Length - 1] : "";
				TDConnector.Shares.Collect(null, AirModelKey.AirMirror, AirModelKey.ClickNonRootHelper, id);
			}
		}

		/// <summary>
		/// Polling starts only after the page has loaded, so the device messages have a page to
		/// receive them. If the controller is inactive, the first tick returns without restarting
		/// the timer.
		/// </summary>
		private void flDelegate_OnFinishedLoad(object sender, EventArgs e)
		{
			webViewSOS.Hidden = false;
			viewPrompt.Hidden = true;
			_timer.Start();
		}

		private void flDelegate_OnProvisionalLoad(object sender, EventArgs e)
		{
			try
			{
				viewPrompt.Hidden = false;
				webViewSOS.Hidden = true;
				btnRetry.Hidden = true;
                imgIcon.Image = ResourcesHelper.GetImage(AirHelper.GarroVikIconFileName);
				setlblPromptStringValue(ResourcesHelper.GetString("Feedback_Loading"));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FeedbackController.flDelegate_OnProvisionalLoad");
			}
		}

		/// <summary>
		/// Calls from the timer or job threads are posted back to the main thread and re-enter this
		/// method there. The method name gets moduleName, or "NonRoot_" when moduleName is empty,
		/// as a prefix, and nothing is sent when json is empty.
		/// </summary>
		private void webViewCallWebScript(string method, string json, string moduleName = "")
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(
				() =>
				{
					webViewCallWebScript(method, json, moduleName);
				}
				);
				return;
			}
			method = (moduleName.IsEmpty() ? _moduleName : moduleName) + method;
			if (method.IsNotEmpty() && json.IsNotEmpty())
			{
				((TBWebView)webViewSOS).CallWebScriptMethod("PC_API", new NSObject[] { new NSString(method), new NSString(json) });
			}
		}

		/// <summary>
		/// Repeating the same state is ignored except for Initital, which is always sent and clears
		/// _current. For example, a second Failure in a row sends nothing. Initital, Failure and
		/// Success abort the jobs under both ThreadManager keys.
		/// </summary>
		void updateWebScript(NonRootStatusEnum state, string fromModule = "", string deviceId = "", string deviceName = "")
		{
			if (_updateState == state && state != NonRootStatusEnum.Initital)
			{
				return;
			}
			if (state == NonRootStatusEnum.Initital)
			{
				_current.SetEmpty();
			}
			JObject p = new JObject();
			p.Add("deviceId", deviceId);
			p.Add("deviceName", deviceName);
			p.Add("state", (int)state);
			p.Add("from", fromModule);
			webViewCallWebScript("updateState", p.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[0]));
			_updateState = state;
			if (state == NonRootStatusEnum.Initital || state == NonRootStatusEnum.Failure || state == NonRootStatusEnum.Success)
			{
				ThreadManager.Shares.Abort(_startRootKey, fromModule + "->" + state.ToString());
				ThreadManager.Shares.Abort(_isFinishRootKey, fromModule + "->" + state.ToString());
			}
		}

		/// <summary>
		/// Sends the given array to the page as it is, without checking or updating the cache.
		/// </summary>
		void adddDevices(JsonArray devices)
		{
			JsonObject props = new JsonObject();
			props.Add("devices", devices);
			string json = JsonParser.SaveString(props);
			webViewCallWebScript("addDevices", json);
		}

		/// <summary>
		/// Sends the given IDs without changing the cache.
		/// </summary>
		void removeDevices(JArray devices)
		{
			JObject props = new JObject();
			props.Add("ids", devices);
			string json = props.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[0]);
			webViewCallWebScript("removeDevices", json);
		}

        /// <summary>
        /// When remove is true, drops the cache entries matching _current.DeviceId and tells the
        /// page to remove deviceId. The caller shown here passes _current.DeviceId, so both refer
        /// to the same device.
        /// </summary>
        void removeDevices(string deviceId, bool remove = true)
		{
			if (remove)
			{
				unRootDevices.RemoveAll(aa => aa.ID.Compare(_current.DeviceId));
			}
			var devices = new JArray();
			devices.Add(deviceId);
			JObject props = new JObject();
			props.Add("ids", devices);
			string json = props.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[0]);
			webViewCallWebScript("removeDevices", json);
		}

		/// <summary>
		/// Set by Run and read once by the page's start command in nonRootActiveHandler.
		/// </summary>
		AirDevice _currDevice;

		public void Active(ICWindowEventArgs e)
		{
			isActivated = true;
		}

		public void Deactivate(ICWindowEventArgs e)
		{
			isActivated = false;
		}

		/// <summary>
		/// Starts a given device from outside this page. updateWebScript(Initital) must come before
		/// SetValue because Initital clears _current. The "Run" job refreshes the device list and
		/// starts the device only if its serial is now cached and no other state has been pushed
		/// since the reset.
		/// </summary>
		public void Run(AirDevice device, string deviceName, int localPort, int globalPort, bool useStream)
		{
            string sn = device.AirMirror.SerialNumber;
			string deviceId = device.DeviceID;
			_currDevice = device;
			updateWebScript(NonRootStatusEnum.Initital, "Run");
			_current.SetValue(sn, deviceName, useStream, localPort, globalPort, true);
			ThreadManager.Shares.Start("Run",
			() =>
			{
				string authDevices = "";
				refreshDevices(out authDevices);
				if (unRootDevices.Exists(aa => aa.ID.Compare(sn)))
				{
					if (_updateState == NonRootStatusEnum.Initital || _updateState == NonRootStatusEnum.None)
					{
						// authDevices already comes wrapped in "|", so "|A|B|" becomes "||A|B||",
						// which still contains "|A|".
						string authserials = "|" + authDevices + "|";
						string serial = "|" + sn + "|";
						startAirMirrorWithoutRootThread(sn, deviceName, authserials.ContainsEx(serial), true, localPort, globalPort, useStream);
					}
				}
			}
			)
			;
		}

		public void InitControlTitles(ICWindowEventArgs e)
		{
			throw new System.NotImplementedException();
		}

		public void Resize(ICWindowEventArgs e)
		{
			throw new System.NotImplementedException();
		}

		public NSWindowController WindowController { get { throw new NotImplementedException(); } }

		public NSViewController ViewController { get { return this; } }

		public string Identify { get { throw new NotImplementedException(); } }

		public bool ShowPushFailedView { get { throw new NotImplementedException(); } }

		public NSWindow Window { get { throw new NotImplementedException(); } }
		public void Reload(ICWindowEventArgs e)
		{
			throw new System.NotImplementedException();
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

		public void SendAction(string actionName, params object[] args)
		{
		}
	}
}
