/*
 * Runs a device's WAN link attempt, fans session, device and login events out through the
 * CallBack, CallBackForRegister and CallBackForLogin events, and handles sign-up, sign-in, device
 * list refresh and logout for the signed-in user. Register, ValidRegister and RefreshDevicesThread
 * start named ThreadManager workers; their results come back only as AirMsgType events, never as
 * return values. LoginCallBack stores User and sets SocketState to Connected, and Connected is the
 * state the OnCallbackFor* notifiers require. Logout works the other way: it unhooks network
 * events, stops the shared services and aborts every worker before it clears User. UserDevices
 * hangs off the user field and raises DeviceRemoved itself whenever the list is replaced.
 */
namespace GarroVik {
    using Foundation;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Ude;

    public partial class AirSocket : NSObject {
        /// <summary>
        /// LinkWan the device.
        /// </summary>
        /// <param name="dev">Dev.</param>
        public void LinkWan(AirDevice dev)
        {
            // Returns before the try, so a call rejected here adds nothing to the WAN lock number
            // or the try count.
            if (user == null || dev == null || !dev.IsAlive) {
                Log.Information("[AirServivce] LinkWan is canceled because of no more account or the device is not alive");
                return;
            }

            try {
                // Counted before the lock is taken, so it runs even while another thread holds
                // LockLinkWAN; the lock makes attempts for the same device run one after another.
                dev.AddWANLockNum();
				lock ( dev.LockLinkWAN ) {
					// When this check fails, nothing is linked, but the finally still adds to the
					// try count.
					if ( dev.CheckTryLinkWANCount ( ) ) {
                        // Remote-support devices open the "wan" pipe straight away and skip the
                        // address lookup and bit data below.
                        if (dev.IsRemoteSupport) {
                            dev.PipeWebSocket.CreateDevicePipe("wan", AirDeviceStatus.Wan);
						} else {
						    // The address is fetched only when no non-empty LBSData is cached, so
						    // later attempts reuse it.
						    if ( dev.LBSData == null || dev.LBSData.IsEmpty ( ) ) {

                                JsonObject json = null;

                                json = AirHelper.GetLBDataAddress(dev.DeviceID);

                                if (json == null || json.ContainsKey("err")) {
                                    // A null reply gives -1341000 + -26000 = -1367000; a server
                                    // error with code 5 gives -1340995. The sum is cast to the
                                    // enum.
                                    dev.LinkState = (LinkDeviceStateEnum)(-1341000 + (json == null ? -26000 : json.GetInt("code")));
                                    // Handlers get the raw reply text when the server answered,
                                    // and a fixed text when nothing came back.
                                    OnCallBack(AirMsgType.DeviceGetSocketAddressFaild, json == null ? "unable to get socket address" : JsonParser.SaveString(json), dev);
                                    return;
                                }

							    // A reply that converts to empty data is reported as unparseable,
							    // apart from a failed fetch.
							    var lbs = AirLBSData.Convert ( json, false );
							    if ( lbs.IsEmpty ( ) )
							    {
                                    dev.LinkState = LinkDeviceStateEnum.ParseDataAddressFailed;
                                    OnCallBack(AirMsgType.DeviceCanNotAnalysisData, string.Empty, dev);
                                    return;
                                }

							    dev.LBSData = lbs;
						    }

                            // Recomputed on every attempt, cached data included, so the current
                            // IsSocketError is taken into account.
                            dev.LBSData.RealDataUrl = dev.GetRealDataUrl(dev.IsSocketError);

                            Log.Debug("real url for wan: {0}, {1}, {2}", dev.Info, dev.LBSData.RealDataUrl, dev.IsSocketError);

                            // The pipe is created and DevicePipeConnecting is raised before bit
                            // data is looked up; a failed lookup only sets LinkState and leaves
                            // the pipe in place.
                            dev.PipeWebSocket.CreateDevicePipe("wan", AirDeviceStatus.Wan);
                            OnCallBack(AirMsgType.DevicePipeConnecting, string.Empty, dev);
                            if (dev.LBSBitData == null) {
                                GetLBSBitData(dev);
						    }
						    if ( dev.LBSBitData == null ) {
							    dev.LinkState = LinkDeviceStateEnum.BitDataAddressFail;
						    }
						}
                    }
				}
			} catch (ThreadAbortException) {
			} catch(Exception ex ) {
			    // Any other failure is logged and marks the device with LinkState Exception; the
			    // ThreadAbortException catch above changes nothing.
			    dev.LinkState = LinkDeviceStateEnum.Exception;
			    Log.Warning( ex, "[AirServivce] LinkWan is exception" );
			}
			
			finally {
			    // Runs for every call that got past the first guard, including early returns after
			    // a failed lookup.
			    dev.AddTryLinkWANCount();
			}
		}

		#region OnCallBack
        /// <summary>
        /// The list overload sets no LastMsgType and no DeviceCount; an exception from a handler is
        /// logged here instead of reaching the caller.
        /// </summary>
        public void OnCallBack(AirMsgType t, List<AirDevice> changedDevices, string callFrom = "")
        {
            try
            {
                CallBack?.Invoke(this, new AirEventArgs(t, changedDevices){ CallFrom = callFrom });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[AirServivce] androidSocket.OnCallBack Error");
            }
        }
		
		/// <summary>
		/// These overloads all end in the five-argument overload below, filling the missing parts
		/// with null or an empty string.
		/// </summary>
		public void OnCallBack(AirMsgType t, AirDevice dev)
		{
			OnCallBack(t, null, dev, string.Empty, null);
		}
		
		public void OnCallBack(AirMsgType t, AirDevice dev, string err, object value)
		{
			OnCallBack(t, null, dev, err, value);
		}

		/// <summary>
		/// The named arguments pick the (type, device, err, value) overload, so msg is null and
		/// value is an empty string.
		/// </summary>
		public void OnCallBack(AirMsgType t)
		{
		    OnCallBack(t, dev: null, err: null, value: string.Empty);
		}
		
		public void OnCallBack(AirMsgType t, object msg)
		{
			OnCallBack(t, msg, null, string.Empty, null);
		}
		
		public void OnCallBack(AirMsgType t, object msg, AirDevice dev)
		{
			OnCallBack(t, msg, dev, string.Empty, null);
		}
		
		/// <summary>
		/// Records the type on the device before raising, so a handler reading LastMsgType already
		/// sees this event.
		/// </summary>
		public void OnCallBack(AirMsgType t, object msg, AirDevice dev, string err, object value = null)
		{
			try
            {
                if (dev != null) {
                    dev.LastMsgType = t;
                }

                // DeviceCount is read from AirSocket.Shares, not from this instance.
                CallBack?.Invoke(this, new AirEventArgs(t, msg, dev, err){DeviceCount = AirSocket.Shares.DeviceCount, Value = value});
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[AirServivce] androidSocket.OnCallBack Error");
            }
        }
		
		/// <summary>
		/// Raises NewAlert with the alert as the message; the overload without arguments raises
		/// ShowAlert with none.
		/// </summary>
		public void ShowAlert(object alert)
		{
			OnCallBack(AirMsgType.NewAlert, alert);
		}
		
		public void ShowAlert()
		{
			OnCallBack(AirMsgType.ShowAlert);
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Only Connected counts; Knockout and every other state read as false.
		/// </summary>
		public bool IsConnected{
			get{
				return SocketState == GarroVikStateEnum.Connected;
			}
		}
		
		/// <summary>
		/// False whenever no user is set.
		/// </summary>
		public bool IsNotAccountLogin{
			get{
				return User != null && (User.AccountType == AirAccountType.NotAccountLogin || User.AccountType == AirAccountType.NonRootLogin);
			}
		}
		#endregion
		
		/// <summary>
		/// Each OnCallbackFor* notifier raises its event only while IsConnected is true; in any
		/// other state the call does nothing.
		/// </summary>
		public void OnCallbackForJTokenKnockout()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.KnockoutByJToken, dev: null, err: null, value: string.Empty);
		}
		
		public void OnCallbackForSwitchAccount()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.SwitchAccount, dev: null, err: null, value: string.Empty);
		}
		
		/// <summary>
		/// Write-only. Setting false does nothing; setting true drops the push state and moves
		/// SocketState to Knockout, which also silences the notifiers above.
		/// </summary>
		public bool Knockout {
			set{
				if ( value ) {
                    pushConnectState = AirPushConnectState.NotConnected;
					SocketState = GarroVikStateEnum.Knockout;
			    }
			}
		}

		public void OnCallbackForChangedLanguageAndAutoLogin()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.ChangedLanguageAndAutoLogin, dev: null, err: null, value: string.Empty);
		}
		
		public void OnCallbackForChangedLanguageNoLogin()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.ChangedLanguageNotLogin, dev: null, err: null, value: string.Empty);
		}
		
		public void OnCallbackForKnockout()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.Knockout, dev: null, err: null, value: string.Empty);
		}
		
		public void OnCallbackForPwdChanged()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.PwdChange);
		}
		
		public void OnCallbackForViolationsAccount()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.ViolationsAccount);
		}
		
		public void OnCallbackForUnbind()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.Unbind);
		}
		
		public void OnCallbackForDeleteAccount()
		{
            if (!IsConnected) return;
			OnCallBack(AirMsgType.DeleteAccount);
		}

		#region RegisterDelegate
		/// <summary>
		/// Copying the handler to a local keeps an unsubscription between the null check and the
		/// call from causing a null call. Handler exceptions are not caught here; the callers' try
		/// blocks log them.
		/// </summary>
		private void OnCallBackForRegister(AirMsgType a, object b)
		{
			var handler = CallBackForRegister;
			
			if (handler != null)
                handler(this, new AirEventArgs(a, b, null, string.Empty));
		}
		
		private void OnCallBackForRegister(AirMsgType a)
		{
			var handler = CallBackForRegister;
			
			if (handler != null)
                handler(this, new AirEventArgs(a, null, null, string.Empty));
		}
		#endregion
		
		/// <summary>
		/// ValidRegister passes its validCode in as pwd. The outcome is reported as exactly one
		/// register event, or only logged if something throws.
		/// </summary>
		private void ValidRegisterCallBack(string acct, string pwd)
		{
			try {
				var msg = AirHelper.ValidRegister(acct, pwd);
			
	            JsonObject json = null;
	            // A result counts only when Code is 1 and Value is a JsonObject; anything else
	            // raises RegisterValidFail with no message.
	            if (msg.Code == 1 && msg.Value != null)
	                json = msg.Value as JsonObject;
	            
	            if ( json == null ) {
                    OnCallBackForRegister(AirMsgType.RegisterValidFail);
	                return;
	            }
	            
	            var resp = AirSignUp.Convert(json);
	            if (resp == null)
	            {
					OnCallBackForRegister(AirMsgType.RegisterValidFail);
					return;
	            }
	
	            // Codes are checked in order and the first match wins; any other code falls
	            // through to RegisterValidFail with the server message.
	            if (resp.Code == AirServerCode.Success) //Success
	            {
	            	OnCallBackForRegister(AirMsgType.RegisterSuccess, resp.Msg);
	            	return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.AccountUnavailable) // Register Account Failure
	            {
	            	OnCallBackForRegister(AirMsgType.RegisterValidError, resp.Msg);
	            	return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.EmailValidTimeout) // Email valid timeout
	            {
	            	OnCallBackForRegister(AirMsgType.RegisterValidTimeout, resp.Msg);
	            	return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.OperateFrequency) // Email valid frequency
	            {
	            	OnCallBackForRegister(AirMsgType.RegisterOperateFrequency, resp.Msg);
	            	return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.EmailExist) //Email is already been used
	            {
	            	OnCallBackForRegister(AirMsgType.RegisterEmailExist, resp.Msg);
	            	return;
	            }
	
	            OnCallBackForRegister(AirMsgType.RegisterValidFail, resp.Msg);
			} catch (Exception ex) {
				Log.Warning(ex, "[AirServivce] ValidRegister Exception");
			}
		}
		
		/// <summary>
		/// Has the same shape as ValidRegisterCallBack but its own mapping: no JSON gives
		/// RegisterFailed, a failed conversion gives RegisterCanntAnalysisData, and an unmatched
		/// code gives RegisterReturnErrorCode.
		/// </summary>
		private void RegisterCallBack(string acct, string pwd, string nickname, string strCaptcha, string strPhpsessid, bool isThirdParty)
		{
			try {
				var msg = AirHelper.Register(acct, pwd, nickname, strCaptcha, strPhpsessid, isThirdParty);
				
	            JsonObject json = null ;
	            if (msg.Code == 1 && msg.Value != null)
	                json = msg.Value as JsonObject;
	          
	            if(json == null)
	            {
	
                    OnCallBackForRegister(AirMsgType.RegisterFailed);
	                return;
	            }
	            
	            var resp = AirSignUp.Convert(json);
	            if (resp == null)
	            {
					OnCallBackForRegister(AirMsgType.RegisterCanntAnalysisData);
					return;
	            }
	
	            // Code3 is tested before Success and ends the attempt as RegisterFailed.
	            if (resp.Code == AirServerCode.Code3)
	            {
					OnCallBackForRegister(AirMsgType.RegisterFailed, resp.Msg);
					return;
	            }
	
	            if (resp.Code == AirServerCode.Success)
	            {
	            	// A true validate flag reports RegisterSuccess; otherwise RegisterValid is
	            	// sent. Both carry the server message.
	            	if (json.GetBool("validate")) {
	            		OnCallBackForRegister(AirMsgType.RegisterSuccess, resp.Msg);
	            	}
	            	else {
	            		OnCallBackForRegister(AirMsgType.RegisterValid, resp.Msg);
	            	}
	              
	                return;
	            }
	
	            if (resp.Code == AirRegisterServerCode.Maintenance)
	            {
					OnCallBackForRegister(AirMsgType.RegisterMaintenance, resp.Msg);
					return;
	            }
	
	            if (resp.Code == AirRegisterServerCode.InterfaceAstrict)
	            {
					OnCallBackForRegister(AirMsgType.RegisterInterfaceAstrict, resp.Msg);
					return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.VerificationCodeEfficacy) //Verification code efficacy
	            {
					OnCallBackForRegister(AirMsgType.RegisterVerificationCodeEfficacy, resp.Msg);
					return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.VerificationCodeFailed) //Verification code error
	            {
					OnCallBackForRegister(AirMsgType.RegisterVerificationCodeFailed, resp.Msg);
					return;
	            }
	
	            if (resp.Code == AirRegisterServerCode.EmailEmpty) //Email empty
	            {
					OnCallBackForRegister(AirMsgType.RegisterEmailEmpty, resp.Msg);
					return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.EmailExist) //Email is already been used
	            {
					OnCallBackForRegister(AirMsgType.RegisterEmailExist, resp.Msg);
					return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.EmailFormatFailed) //Email format error
	            {
					OnCallBackForRegister(AirMsgType.RegisterEmailFormatFailed, resp.Msg);
					return;
	            }
	
	            if (resp.Code == AirRegisterServerCode.NickMecism) //Nickname Mecism
	            {
					OnCallBackForRegister(AirMsgType.RegisterNickMecism, resp.Msg);
					return;
	            }
	
	            if (resp.Code == AirRegisterServerCode.PasswordEmpty) // Password empty
	            {
					OnCallBackForRegister(AirMsgType.RegisterPasswordEmpty, resp.Msg);
					return;
	            }
	
	            if (resp.Code == AirRegisterServerCode.PasswordFormatFailed) //Password format error
	            {
					OnCallBackForRegister(AirMsgType.RegisterPasswordFormatFailed, resp.Msg);
					return;
	            }
	            
	            if (resp.Code == AirRegisterServerCode.PasswordVerificationFailed) //password Verification failed
	            {
					OnCallBackForRegister(AirMsgType.RegisterPasswordVerificationFailed, resp.Msg);
					return;
	            }

		        if (resp.Code == AirRegisterServerCode.InvalidNickname) //Invalid Nickname failed
		        {
					OnCallBackForRegister(AirMsgType.RegisterInvalidNickname, resp.Msg);
					return;
		        }

				// Passes the whole response rather than Msg, so a handler can read the unmatched
				// code.
				OnCallBackForRegister(AirMsgType.RegisterReturnErrorCode, resp);
			} catch (Exception ex) {
				Log.Warning(ex, "[AirServivce] Register Exception");
			}
		}
		
		/// <summary>
		/// Starts a worker only when none named "Register" is alive; a call made while one runs is
		/// dropped without any callback.
		/// </summary>
		public void Register(string acct, string pwd, string nickname, string strCaptcha, string strPhpsessid, bool isThirdParty)
		{
			if(
                !ThreadManager.Shares.IsAlive("Register")
            ){
				ThreadManager.Shares.Add("Register", ()=>
				{
				    RegisterCallBack(acct, pwd, nickname, strCaptcha, strPhpsessid, isThirdParty);
				});
			}
		}
		
		/// <summary>
		/// Works like Register, under the worker name "ValidRegister".
		/// </summary>
		public void ValidRegister(string acct, string validCode)
		{
			if(
                !ThreadManager.Shares.IsAlive("ValidRegister")
            ){
				ThreadManager.Shares.Add("ValidRegister", ()=>
				{
					ValidRegisterCallBack(acct, validCode);
				});
			}
		}

		// Notification count changed
		private void OnDeviceStatusChange(AirDeviceStatusArgs arg)
		{
			// Names not listed keep SocketNotify. The result goes out as the message of a
			// TipCountChange event for the device.
			var msg = AirMsgType.SocketNotify;

            switch (arg.PropertyName)
			{
				case "Notification":
					msg = AirMsgType.SocketNotify;
					break;
				case "CallState":
					msg = AirMsgType.CallState;
					break;
				case "FileTransfer":
					msg = AirMsgType.SocketFileTransfer;
					break;
				case "Sms":
					msg = AirMsgType.SocketSms;
					break;
				default:
					break;
			}
			
			// Msg count change
			OnCallBack(AirMsgType.TipCountChange, msg, arg.Device);
		}
		
		/// <summary>
		/// Raises DeviceStatusChange carrying only the device.
		/// </summary>
		private void OnDeviceTransStatusChange(AirDeviceStatusArgs arg)
		{
			OnCallBack(AirMsgType.DeviceStatusChange, arg.Device);
		}
		
		/// <summary>
		/// Refresh device list 
		/// </summary>
		/// <param name="a">Action</param>
		/// <param name="needClearReconnectCount">default is true</param>
        /// <param name="notifyDevicesChanged">default is true</param>
        private void DevicesInfo(Action a, bool needClearReconnectCount = true, bool notifyDevicesChanged = true)
        {
		    try
		    {
		        // The device list is replaced only when the reply has err equal to 1 and a devices
		        // key. For example, {"err":0} leaves UserDevices unchanged, though the status
		        // check below still runs.
		        var devices = DeviceInfo();
		        if (!devices.IsEmpty())
		        {
		            var json = JsonParser.ParseString(devices);
		            if(json != null && json.GetInt("err") == 1 && json.ContainsKey("devices"))
		            {
		                // Convert gets the account id and the current list along with the new
		                // array.
		                var changedDevices = AirDevice.Convert(
		                    user?.AccountId,
		                    UserDevices,
		                    json["devices"] as JsonArray);

		                // The setter sorts the list and raises DeviceRemoved for devices that are
		                // gone, all before DeviceChanged is raised here.
		                UserDevices = changedDevices;
		                OnCallBack(AirMsgType.DeviceChanged, changedDevices);
		            }
		        }

		        // Runs even when the reply was empty or rejected.
		        CheckAllDeviceStatus(needClearReconnectCount, notifyDevicesChanged);
		    }
		    catch (ThreadAbortException)
		    {
		    }
		    catch (Exception ex)
		    {
                Log.Warning(ex, "[AirServivce] DevicesInfo Exception");
		    }
		    finally
		    {
		        // Runs in the finally, so the caller's action fires after a success, an exception
		        // or an abort alike.
		        if (a != null)
		            a();
		    }
		}

		/// <summary>
		/// Refreshes the device list on a worker thread, then calls callBack. One refresh runs at a
		/// time: a call made while one runs is dropped.
		/// </summary>
		public void RefreshDevicesThread(EventHandler callBack, bool needClearReconnectCount = true, bool notifyDevicesChanged = true)
		{
			// The callback gets this instance as sender and EventArgs.Empty; a null callBack is
			// allowed.
			ThreadManager.Shares.Add("RefreshDevicesThread", () => DevicesInfo(() => callBack?.Invoke(this, EventArgs.Empty), needClearReconnectCount, notifyDevicesChanged));
		}
		
		/// <summary>
		/// Never null: with no user or no device list it returns a new empty list, so adding to
		/// that list changes nothing stored.
		/// </summary>
		public List<AirDevice> UserDevices{
			get{
				if(user != null)
					if(user.Devices != null)
						return user.Devices;
				return new List<AirDevice>();
			}
			// Ignored while no user is set. The old list is copied before the new one is stored so
			// it can be compared afterwards.
			set{
				if(user != null){
					
					var arrayClone = UserDevices.ToList();
					user.Devices = value;

					// A null value clears the stored list and raises no DeviceRemoved events.
					if (value != null)
					{
						// Sorts the caller's list in place.
						value.Sort(AirSort.Instance.SortForDevice);
						var newDevices = value.ToList();
						// For example, old [A(id1), B(id2)] and new [A'(id1), C(id3)]: if A' is a
						// different object, both A and B stay in the copy. A is matched by
						// DeviceID and skipped, and only B raises DeviceRemoved.
						if (arrayClone != null && arrayClone.Count > 0)
						{
							newDevices.ForEach(a => arrayClone.Remove(a));
							foreach (var item in arrayClone)
							{
								if (value.Find(p => p.DeviceID == item.DeviceID) == null)
									OnCallBack(AirMsgType.DeviceRemoved, item);
							}
						}
					}
					
					if (arrayClone != null)
					{
						arrayClone.Clear();
						arrayClone = null;
					}
				}
			}
		}
		
		/// <summary>
		/// All device count
		/// </summary>
		/// <value>The count of the device.</value>
		public int DeviceCount{
			get{
				// Counts every device; it is 0 while signed out.
				return UserDevices.Count;
			}
		}
		
		/// <summary>
		/// Current user devices (only the limited device types when the account has them)
		/// </summary>
		/// <value>The count of the device.</value>
		public int RealDeviceCount{
			get{
				var count = 0;
                // When DgkBzU7APgZ or its Devices is null, the count is 0 even if UserDevices
                // holds devices.
                if (DgkBzU7APgZ != null && DgkBzU7APgZ.Devices != null)
                {
					if (DgkBzU7APgZ.NeedLimitDeviceType != null) {
	                	// Sums the devices of each listed type. Types [1,2] over devices of types
	                	// 1, 1 and 3 give 2; a repeated type such as [1,1] counts its devices
	                	// twice, giving 4.
	                	foreach (IJsonType item in DgkBzU7APgZ.NeedLimitDeviceType) {
	                		var type = item.ToInt();
	                		count += this.UserDevices.Count(p => p.DevicesType == type);
	                	}
					} else
                    	count = UserDevices.Count;
                }
                
                return count;
			}
		}

		public bool IsGreaterthanMaxDeviceCount {
			get{
				// Needs a non-null User. A MaxUserDeviceCount of -1 turns the limit off; with 3, a
				// real count of 4 gives true and 3 gives false.
				return User.MaxUserDeviceCount != -1 && RealDeviceCount > User.MaxUserDeviceCount;
			}
		}
		
		public void Logout()
		{
			try {
				var accountId = "";
				var sessionToken = "";
				var jtoken = "";
                // Read before any teardown, so the push logout gets the id from the ended session.
                var puship = KGarroVikID;

                mHasShowNoNotificationGuide = false;
                PushConnectState = AirPushConnectState.NotConnected;
                AirSetting.UrlPush = "";
                AirSetting.UrlPushBack = "";

                // Raised while User is still set, so handlers can still read the account.
                OnCallBack(AirMsgType.Logout);
                
                SCNetworkReachability.Shares.NetworkConnectChange -= OnNetworkConnectivityChanged;
                SCNetworkReachability.Shares.IpAddressChanged -= OnLocalIPAddressChanged;
                
                // Without a user the credentials stay empty strings, and LogoutPush is still
                // called.
                if(user != null)
				{
					accountId = user?.AccountId ?? "";
					sessionToken = user?.SessionToken ?? "";
					jtoken = user?.JToken ?? "";
				}

                LogoutPush(accountId, puship, sessionToken, jtoken);

                // Device status is reset before each device's adapters are disposed.
                ResetAllDeviceStatus();
                // The devices' mirror, keyboard, cloud and file adapters end with the session, as the
                // next sign-in makes the devices anew.
                UserDevices.ForEach(a => AirHelperEx.DisposeDevice(a.DeviceID));

                if(dataCache != null)
		            dataCache.Clear();

				// An exception here skips the rest of this block but is logged, so User is still
				// cleared below.
				try{
					AirFileServer.Shares.Stop();
					TransferManager.Shares.Dispose();
					// Ends every ThreadManager worker, including a running login, registration or
					// refresh; those methods catch ThreadAbortException without raising an event.
					ThreadManager.Shares.AbortAll();
					AirLocalHttpServer.Stop();
					TaskCommit.Shares.Stop();
					Friends.Clear();
					NearbyDevices.Clear();
                    StopBoujour();

                    if (WaittingLoginResultCache != null)
                        WaittingLoginResultCache.Clear();

                    if (WaittingLoginResultLocker != null)
                        WaittingLoginResultLocker.Clear();

                    if (RemoveNearbyDevices != null)
		                RemoveNearbyDevices.Clear();

				} catch(Exception ex){
					Log.Warning( ex, "[AirServivce] Logout Exception" );
				}

                // Cleared only after the services have stopped; the pasteboard watcher stops last.
                User = null;
                PasteboardWatcher.ShareWatcher.Stop();
            }
			catch (Exception ex) {
				Log.Warning( ex, "[AirServivce] Logout Exception" );
			}
		}

        #region Login

		#region LoginDelegate
		/// <summary>
		/// Login results go to CallBackForLogin, with no device or error text; a handler exception
		/// is caught by LoginCallBack's try.
		/// </summary>
		private void OnCallBackForLogin(AirMsgType a, object b)
		{
			var handler = CallBackForLogin;
			
			if (handler != null)
                handler(this, new AirEventArgs(a, b, null, string.Empty));
		}
		
		private void OnCallBackForLogin(AirMsgType a)
		{
			var handler = CallBackForLogin;
			
			if (handler != null)
                handler(this, new AirEventArgs(a, null, null, string.Empty));
		}
        #endregion
		
		/// <summary>
		/// Makes one login or auto-login request, times it, and reports one outcome as a detailed
		/// login report plus an AirMsgType event, or as failure events when something throws.
		/// </summary>
		private void LoginCallBack(string acct, string pwd, bool isAutoLogin, bool isThirdParty)
		{
			try {
				ExecuteResult msg = ExecuteResult.Empty;
				
				JsonObject json = null;
				
				int code = 0;
				var responseJsonString = string.Empty;
				var req = string.Empty;

                var isAuto = AirHelper.IsAutoChannel;
                LoginWatch = new AirWatch("API.Log");
                LoginWatch.Start();
			    // isThirdParty is passed on only for auto login.
			    if (isAutoLogin)
			    {
			        msg = AirHelper.AutoLogin(acct, pwd, isThirdParty);
			    }
			    else
			    {
			        msg = AirHelper.Login(acct, pwd);   
			    }

                LoginWatch.Finish();

			    Log.Debug("[AirServivce] _netWithResTimer LoginCallBack need time=" + LoginWatch.ElapsedMilliseconds);
			    

				// json stays null when Value is missing or is not a JsonObject.
				if (msg.Value != null)
    				json = msg.Value as JsonObject;

				if (msg.IsOk) {
					
					if (json == null ) {
						Log.Information("[AirSocket] Login success but the result is empty");
						code = msg.ReturnCode;
	                    OnCallBackForLogin(null, "0", AirErrorCode.SignInOtherException, req, responseJsonString, false);
						// Folds the return code into a negative number: 0 gives -1100000, and both
						// 5 and -5 give -1100005.
						OnCallBackForLogin(AirMsgType.UserLoginFailed, -1100000 + (code > 0 ? (-1*code) : code));
	                    return;
	                } else {
						responseJsonString = JsonParser.SaveString(json);
					}
					
	                var resp = AirSignIn.Convert(json);

	                if (resp == null)
	                {
						Log.Information("[AirSocket] Login success but the result can't convert to Model, so do as error");
						OnCallBackForLogin(AirMsgType.UserLoginCanNotAnalysisData);

	                    // code is still 0 on this path, so the reported error is
	                    // (AirErrorCode)(-1100000).
	                    OnCallBackForLogin(null, "0", (AirErrorCode)(-1100000 + (code > 0 ? (-1*code) : code)), req, responseJsonString, false);

	                    return;
	                }

					if (resp.User == null) {
						OnCallBackForLogin(AirMsgType.UserLoginFailed);
	                    return;
					}

					// Compares the returned account with the mAcct field, trimmed and ignoring
					// case, not with the acct argument. An empty returned account skips the check.
					if ( resp.User.Account.IsNotEmpty() && string.Compare(resp.User.Account.Trim(), mAcct.Trim(), true) != 0 ) {
					    req = AirHelper.GetLoginReq(mAcct, mPwd);
						OnCallBackForLogin(resp.User, "0", AirErrorCode.UserAccountDontMatch, req, responseJsonString, false);

						OnCallBackForLogin(AirMsgType.UserAccountDoesNotMatch);
	                    return;
					}
					
					// These fields are written before the empty-token check, so a login that fails
					// there still overwrites them.
					token = resp.User.SessionToken ?? "";
					KGarroVikID = resp.User.DeviceID ?? "";
					UserUniqueID = resp.User.UniqueId;
					
					if (token.IsEmpty()) {
						Log.Information("[AirSocket] Get SessionToken fails , call back the fail state");
	                    OnCallBackForLogin(AirErrorCode.GetSession, req, token);
	                    return;
	                }
					
					// User is set before SocketState becomes Connected, and the detailed report
					// goes out before UserLoginSuccess.
					User = resp.User;
					SocketState = GarroVikStateEnum.Connected;

					OnCallBackForLogin(resp.User, resp.Code, AirErrorCode.Success, "", "", false);
					OnCallBackForLogin(AirMsgType.UserLoginSuccess);
				} else {
					
					code = msg.ReturnCode;
					req = msg.Message;

                    // A Message in the JSON body replaces msg.Message as the failure text.
                    if (json != null && json.ContainsKey(JSONKeys.Message)) {
                        req = json.GetString(JSONKeys.Message, false);
                    }
					Log.Information("[AirSocket] Login fail, code = {0} , msg = {1}", code, req);
					// Codes -1 to -8 map to their own events. -1130008 and -99999 carry msg.Value
					// when there is one, else the text.
					switch (code)
					{
						case -1:
							OnCallBackForLogin(AirMsgType.UserLoginFailed);
							break;
						case -2:
							OnCallBackForLogin(AirMsgType.UserLoginAccountDoesnotExist);
							break;
						case -3:
							OnCallBackForLogin(AirMsgType.UserLoginPasswordIsNotCorrect);
							break;
						case -4:
							OnCallBackForLogin(AirMsgType.UserLoginTokenInvalid);
							break;
						case -5:
							OnCallBackForLogin(AirMsgType.UserLoginFailedCountNimiety);
							break;
						case -6:
							OnCallBackForLogin(AirMsgType.UserLoginMaintenance, req);
							break;
						case -7:
							OnCallBackForLogin(AirMsgType.UserLoginVersionIsLow, req);
							break;
						case -8:
							OnCallBackForLogin(AirMsgType.UnsupportTwoStepAuth , req);
							break;
                        case -1130008:
                            OnCallBackForLogin(AirMsgType.LoginAbnormal, msg.Value ?? req);
		                    break;
                        case -99999:
                            OnCallBackForLogin(AirMsgType.ServicesError, msg.Value ?? req);
                            break;
						default:
							// Codes above -1100000 are moved into that range: 500 gives -1100500
							// and -20 gives -1100020. Lower codes such as -1200000 pass unchanged.
							if (code > -1100000)
								OnCallBackForLogin(AirMsgType.UserLoginFailed, -1100000 + (code > 0 ? (-1*code) : code));
							else
								OnCallBackForLogin(AirMsgType.UserLoginFailed, (code > 0 ? (-1*code) : code));
							break;
					}
					
					// Wrong account or wrong password (-2, -3) is reported as UserNameOrPwdError
					// and every other code as Signin. On this path the response text is empty.
					if (code == -2 || code == -3) {
						OnCallBackForLogin(null, code.ToString(), AirErrorCode.UserNameOrPwdError, req, responseJsonString, false);
					} else {
						OnCallBackForLogin(null, code.ToString(), AirErrorCode.Signin, req, responseJsonString, false);
					}
				}
			} catch (ThreadAbortException) {
				
			} catch (Exception ex) {
				// Any other exception is reported as SignInOtherException with the exception text,
				// followed by UserLoginReturnErrorCode with -1120002.
				OnCallBackForLogin(null, "0", AirErrorCode.SignInOtherException, ex.ToString(), string.Empty, false);
				OnCallBackForLogin(AirMsgType.UserLoginReturnErrorCode, -1120002 );
				
				Log.Warning(ex, "[AirServivce] Login Exception");
			}
		}
        
        #endregion
    }
}
