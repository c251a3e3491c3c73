using System;
using Foundation;
using quameVik.CoreFoundation;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.ComponentModel;
using System.Threading;
using System.Net.Sockets;
using System.IO;

namespace quameVik.Android
{
	public partial class AirSocket
	{
		public bool HasRoot(AirDevice dev, EventHandler authCallback)
		{
			bool blnRoot = false;
			try
			{
				int inCount = 15;
				if (dev.Status == AirDeviceStatus.WAN)
				{
					inCount = 40; // wan 40s
				}
				// Converts the budget to a wait of a third: 15 becomes 5 seconds on LAN, 40
				// becomes 13 seconds on WAN after integer division. After that wait the caller is
				// told false if no root answer has arrived yet.
				inCount /= 3;
				ManualResetEvent waitDone = new ManualResetEvent(false);
				BackgroundWorker worker = new BackgroundWorker();
				worker.DoWork += delegate
				{
					string strUrl = "/sdctl/comm/has_root/";
					// The 15 and 40 are passed to GetDataFromPhone independently of inCount, so
					// the request's own limits do not shrink with the wait above.
					string strData = GetDataFromPhone(dev, strUrl, 15, 40, true);
					if (!string.IsNullOrEmpty(strData))
					{
						JsonObject jsonObject = JsonParser.ParseString(strData);
						if (jsonObject != null && jsonObject.ContainsKey("result") && jsonObject["result"].ToString() == "1")
						{
							blnRoot = true;
							if (authCallback != null)
							{
								authCallback(true, EventArgs.Empty);
							}
						}
					}
					waitDone.Set();
					// Clearing the field tells the waiting thread below that the worker has
					// finished, so it does not wait again.
					waitDone = null;
				};
				worker.RunWorkerAsync();
				Common.Log(string.Format("wait {0}s to get root", inCount));
				// Waits only the shortened budget. If the worker finishes later with result 1,
				// authCallback fires a second time with true, after the false already sent below.
				waitDone.WaitOne(inCount * 1000);
				if (!blnRoot)
				{
					if (authCallback != null)
					{
						authCallback(false, EventArgs.Empty);
					}
				}
				// Still non-null means the worker has not finished. The method then blocks up to
				// 40 more seconds so a late true answer can still set the return value.
				if (waitDone != null)
				{
					waitDone.Reset();
					waitDone.WaitOne(40 * 1000);
				}
				Common.Log("GetRoot = " + blnRoot);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocketVNC.HasRoot");
			}
			return blnRoot;
		}

		public InstallPluginResult HasInstallPlugin(AirDevice dev)
		{
			InstallPluginResult installPluginResult = new InstallPluginResult();
			string strUrl = "/sdctl/rc_plugin/check_installed/?version={0}&addon_package_name={1}&url_updatelog={2}&url_download={3}&update_from_url={4}";
			strUrl = string.Format(strUrl, dev.PluginVNCVersions, dev.PluginVNCPackageName, Http.GetInstance().UrlEncode(dev.PluginVNCUpdateLogUrl), Http.GetInstance().UrlEncode(dev.PluginVNCDownloadUrl), dev.PluginVNCUpdateFromUrl);
			string strData = GetDataFromPhone(dev, strUrl, true);
			installPluginResult = InstallPluginResult.Convert(dev, strData);
			Common.Log("HasInstallPlugin = " + installPluginResult.ToString());
			return installPluginResult;
		}

		public void OnCloseVncSocketCallBack(AirDevice dev)
		{
			AirScreenshotArgs asaArgs = new AirScreenshotArgs();
			asaArgs.Device = dev;
			if (asaArgs.Device != null && mp != null)
			{
				mp(this, asaArgs);
			}
		}

		public bool UseGarroVikIme(AirDevice dev)
		{
			int inObserveCount = 0;
			bool blnSuccess;
			// The retry loop only restarts on result -105, for up to 3 attempts in total. Every
			// other outcome, including an exception, leaves after one pass.
			while (true)
			{
				inObserveCount++;
				blnSuccess = false;
				try
				{
					string strUrl = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=3";
					string strData = GetDataFromPhone(dev, strUrl, true);
					JsonObject jsonObject = JsonParser.ParseString(strData);
					if (jsonObject != null && jsonObject.ContainsKey("result"))
					{
						int inResult = JsonGetValue.GetJsonInt(jsonObject, "result");
						switch (inResult)
						{
							case 1:
								string strMsg = JsonGetValue.GetJsonString(jsonObject, "msg");
								// On result 1 the reply's msg is compared ignoring case. Success
								// requires "true" here and "false" in RecoverDefaultIme.
								blnSuccess = string.Compare(strMsg, "true", true) == 0;
								break;
							case -105:
							{
								if (inObserveCount < 3)
								{
									Common.Log("UseGarroVikIme -105 Retry " + inObserveCount);
									continue;
								}
							}
							break;
						}
					}
				}
				catch (Exception ex)
				{
					Common.LogException(ex.ToString(), "AirSocket.UseGarroVikIme");
				}
				break;
			}
			Common.Log("Use GarroVik Ime : " + blnSuccess);
			return blnSuccess;
		}

		public bool RecoverDefaultIme(AirDevice dev)
		{
			int inObserveCount = 0;
			bool blnSuccess;
			while (true)
			{
				// Checked on every pass, so a push connection that drops between retries returns
				// false without another request.
				if (!IsPushConnected) return false;
				inObserveCount++;
				blnSuccess = false;
				try
				{
					string strUrl = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=4";
					string strData = GetDataFromPhone(dev, strUrl, true);
					JsonObject jsonObject = JsonParser.ParseString(strData);
					if (jsonObject != null && jsonObject.ContainsKey("result"))
					{
						int inResult = JsonGetValue.GetJsonInt(jsonObject, "result");
						switch (inResult)
						{
							case 1:
								string strMsg = JsonGetValue.GetJsonString(jsonObject, "msg");
								blnSuccess = string.Compare(strMsg, "false", true) == 0;
								break;
							case -105:
							{
								if (inObserveCount < 3)
								{
									Common.Log("RecoverDefaultIme -105 Retry  " + inObserveCount);
									continue;
								}
							}
							break;
						}
					}
				}
				catch (Exception ex)
				{
					Common.LogException(ex.ToString(), "AirSocket.RecoverDefaultIme");
				}
				break;
			}
			Common.Log("RecoverDefaultIme : " + blnSuccess);
			return blnSuccess;
		}

		public bool CheckDataflowOvertop()
		{
			bool blnDataflowOvertop = false;

			if (mUser != null && mUser.AccountType == AirAccountType.Free)
			{
				mUser.GetDataFlow(null);
				// Only free accounts are checked. The totals are refreshed first, and a remaining
				// quota of zero or less counts as exceeded.
				blnDataflowOvertop = mUser.TotalDataFlow - mUser.UsedDataFlow <= 0;
			}

			Common.Log("DataflowOvertop : " + blnDataflowOvertop);

			return blnDataflowOvertop;
		}

		public bool OpenNotification(AirDevice dev, AirNotify notify)
		{
			bool blnSuccess = false;
			try
			{
				string strUrl = "/sdctl/notification/click/single/?apkid={0}&nid={1}";
				strUrl = string.Format(strUrl, notify.ApkID, notify.MsgID);
				string strData = GetDataFromPhone(dev, strUrl, true);
				JsonObject jsonObject = JsonParser.ParseString(strData);
				if (jsonObject != null)
				{
					int inReslut = JsonGetValue.GetJsonInt(jsonObject, "result");
					if (inReslut == 1)
					{
						blnSuccess = true;
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.OpenNotification");
			}
			Common.Log("Open Notification  " + (blnSuccess == false ? "false" : "true"));
			return blnSuccess;
		}

		public void RecoverSendImage(AirDevice dev)
		{
			try
			{
				Socket vncSocket = null;

				if (!mDictVncSocket.TryGetValue(dev.DeviceID, out vncSocket))
				{
					return;
				}

				List<byte> listBuffer = new List<byte>();

				// Control packets repeat the 4-byte type twice, making an 8-byte header.
				// SendVncMouse, SendVncKeys and SendVncFunctionKeys follow the same layout.
				byte[] arType = IntToArByte((int)MouseType.MOUSR_RECOVER_SEND_IMAGE);

				ListByteAddArByte(listBuffer, arType);

				ListByteAddArByte(listBuffer, arType);

				SendFixationLenght(vncSocket, listBuffer.ToArray());

				Common.Log("RecoverSendImage");

				// Once the raw socket command is sent, the same state is also set through the HTTP
				// screen-lock command.
				sendScreenLock(dev, (int)MouseType.MOUSE_SEND_IMAGE_TURN_ON);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.RecoverSendImage");
			}
		}

		public void StopSendImage(AirDevice dev)
		{
			try
			{
				Socket vncSocket = null;

				if (!mDictVncSocket.TryGetValue(dev.DeviceID, out vncSocket))
				{
					return;
				}

				List<byte> listBuffer = new List<byte>();

				byte[] arType = IntToArByte((int)MouseType.MOUSR_STOP_SEND_IMAGE);

				ListByteAddArByte(listBuffer, arType);

				ListByteAddArByte(listBuffer, arType);

				SendFixationLenght(vncSocket, listBuffer.ToArray());

				Common.Log("StopSendImage");

				sendScreenLock(dev, (int)MouseType.MOUSE_SEND_IMAGE_TURN_OFF);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.StopSendImage");
			}
		}

		public bool sendScreenLock(AirDevice dev, int inlock)
		{
			int inObserveCount = 0;
			bool blnSuccess;
			while (true)
			{
				inObserveCount++;
				blnSuccess = false;
				try
				{
					string strUrl = "/sdctl/comm/screenlock/?cmd=" + inlock;
					string strData = GetDataFromPhone(dev, strUrl, true);
					if (!string.IsNullOrEmpty(strData))
					{
						JsonObject jsonObject = JsonParser.ParseString(strData);
						if (jsonObject != null)
						{
							int inResult = JsonGetValue.GetJsonInt(jsonObject, "result");
							switch (inResult)
							{
								case 1:
									blnSuccess = true;
									break;
								case -105:
								{
									if (inObserveCount < 3)
									{
										Common.Log("sendScreenLock Screen -105  Retry  " + inObserveCount);
										continue;
									}
								}
								break;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Common.LogException(ex.ToString(), "AirSocket.sendScreenLock");
				}
				break;
			}
			return blnSuccess;
		}

		public NSData GetHighDefinitionScreenshot(AirDevice dev)
		{
			NSData imgData = null;
			try
			{
				string strUrl = "/sdctl/comm/screenshot/?q=70&m=2";
				imgData = GetImageFromPhone(dev, strUrl);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.GetHighDefinitionScreenshot");
			}
			Common.Log("Get High Definition Screenshot  " + (imgData == null ? "false" : "true"));
			return imgData;
		}

		private byte[] ReceiveFixationLenght(Socket vncSocket, int inAllLenght)
		{
			if (inAllLenght < 0)
			{
				throw new SocketException((int)SocketError.InvalidArgument);
			}
			// Reads in chunks of at most 64 KB so a large length does not allocate one receive
			// buffer of that size. For a 200000-byte image, that is four reads of up to 65536
			// bytes each.
			const int inChunkLenght = 64 * 1024;
			byte[] arChunk = new byte[Math.Min(inAllLenght, inChunkLenght)];
			using (MemoryStream msData = new MemoryStream(arChunk.Length))	// 定長receive dataall
			{
				int inOffsetLenght = 0;						// 記錄已經receive 大小
				while (inOffsetLenght < inAllLenght)
				{
					// Never asks for more than the bytes still owed, so the next frame's header is
					// not consumed into this one.
					int inLenght = vncSocket.Receive(arChunk, 0, Math.Min(arChunk.Length, inAllLenght - inOffsetLenght), SocketFlags.None);
					// A return of zero means the peer closed. It becomes a SocketException, which
					// ReceiveVncSocket treats as the socket closing.
					if (inLenght <= 0)
					{
						throw new SocketException((int)SocketError.ConnectionReset);
					}
					msData.Write(arChunk, 0, inLenght);
					inOffsetLenght += inLenght;
				}
				return msData.ToArray();
			}
		}

		private VncScreenshot GetVncSockTop(Socket vncSocket)
		{
			VncScreenshot vsScreenshot = new VncScreenshot();
			byte[] arData = null;
			string strData = string.Empty;
			// Loops until Convert accepts a header. If the socket disconnects first, an empty
			// VncScreenshot is returned.
			while (vncSocket.Connected)
			{
				bool blnReadData = false;
				// Frame headers are fixed 128-byte blocks starting with "[x=". If the header
				// begins partway into the block, the bytes before it are dropped.
				arData = ReceiveFixationLenght(vncSocket, 128);
				strData = Encoding.UTF8.GetString(arData);
				if (strData.StartsWith("[x="))
				{
					blnReadData = true;
				}
				else
				{
					int inIndex = strData.IndexOf("[x=");
					if (inIndex != -1)
					{
						string strTop = strData.Substring(inIndex);
						// The header text after inIndex is kept and inIndex more bytes are read,
						// so the header again totals 128 bytes. For example, a header found at
						// offset 10 keeps 118 bytes and reads 10 more.
						arData = ReceiveFixationLenght(vncSocket, inIndex);
						string strReadData = Encoding.UTF8.GetString(arData);
						strData = strTop + strReadData;
						blnReadData = true;
					}
				}
	
				if (blnReadData)
				{
					if (VncScreenshot.Convert(strData, ref vsScreenshot))
					{
						break;
					}
				}
			}	
			return vsScreenshot;
		}

		private NSData GetVncSockImageData(Socket vncSocket, int inImageLen)
		{
			NSData imgData = null;
			if (inImageLen != 0)
			{
				byte[] arData = ReceiveFixationLenght(vncSocket, inImageLen);
				imgData = NSData.FromArray(arData);
			}
			return imgData;
		}

		public void ReceiveVncSocket(AirDevice dev)
		{
			try
			{
				Socket vncSocket = null;
				if (!mDictVncSocket.TryGetValue(dev.DeviceID, out vncSocket))
				{
					return;
				}
				Common.Log("Wait Receive AirMirror Data");
				// The outer loop rebuilds the args for each batch. The inner loop gathers frames
				// until one is marked IsEnd, then raises the screenshot event once for the batch.
				// Removing the device from mDictVncSocket ends both loops.
				while (mDictVncSocket.ContainsKey(dev.DeviceID))
				{
					AirScreenshotArgs asaArgs = new AirScreenshotArgs();
					asaArgs.Device = dev;
					while (mDictVncSocket.ContainsKey(dev.DeviceID))
					{
						VncScreenshot vsScreenshot = GetVncSockTop(vncSocket);
						// ImeBoard 1 means Len counts UTF-8 text bytes and 2 means no payload. Any
						// other value means Len counts image bytes, and a length of zero leaves
						// ImageData null.
						if (vsScreenshot.ImeBoard == 1)
						{
							Common.Log("Show IME");
							asaArgs.ShowIme = true;
							asaArgs.ShowText = GetVncSockText(vncSocket, vsScreenshot.Len);
						}
						else if (vsScreenshot.ImeBoard == 2)
						{
							Common.Log("Hide IME");
							asaArgs.HideIme = true;
						}
						else
						{
							vsScreenshot.ImageData = GetVncSockImageData(vncSocket, vsScreenshot.Len);
						}
						asaArgs.LockScreen = vsScreenshot.LockScreen;
						asaArgs.RotateAngle = vsScreenshot.RotateAngle;
						if (vsScreenshot.IsEnd)
						{
							OnScreenshotCallBack(asaArgs);
							break;
						}
						else
						{
							// Only frames that carry image data are queued. IME-only frames still
							// update the show or hide flags on the args.
							if (vsScreenshot.ImageData != null)
							{
								asaArgs.Screenshots.Add(vsScreenshot);
							}
						}
					}
				}
			}
			catch (SocketException ex)
			{
				OnCloseVncSocketCallBack(dev);
				Common.LogException(ex.ToString(), "AirSocket.ReceiveVncSocket");
			}
		}

		private string GetVncSockText(Socket vncSocket, int inTextLen)
		{
			string strText = string.Empty;
			if (inTextLen != 0)
			{
				byte[] arData = ReceiveFixationLenght(vncSocket, inTextLen);
				strText = ArByteToString(arData);
			}
			return strText;
		}

		public void StopVncSocket(AirDevice dev)
		{
			if (!IsPushConnected) return;
			try
			{
				if (dev != null)
				{
					Socket vncSocket = null;
					if (mDictVncSocket.TryGetValue(dev.DeviceID, out vncSocket))
					{
						// The socket is closed before its entry is removed. The receive loop then
						// sees the entry gone or gets a SocketException, and either way it stops.
						vncSocket.Close();
						mDictVncSocket.Remove(dev.DeviceID);
					}
				}
			}
			catch (SocketException ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.ReceiveVncSocket");
			}
		}

		private void OnScreenshotCallBack(AirScreenshotArgs asaArgs)
		{
			if (mq != null)
			{
				mq(this, asaArgs);
			}
		}

		public bool DeblockingScreen(AirDevice dev)
		{
			int inObserveCount = 0;
			bool blnSuccess;
			while (true)
			{
				inObserveCount++;
				blnSuccess = false;
				try
				{
					string strUrl = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=1";
					string strData = GetDataFromPhone(dev, strUrl, true);
					if (!string.IsNullOrEmpty(strData))
					{
						JsonObject jsonObject = JsonParser.ParseString(strData);
						if (jsonObject != null)
						{
							int inResult = JsonGetValue.GetJsonInt(jsonObject, "result");
							switch (inResult)
							{
								case 1:
									blnSuccess = true;
									break;
								case -105:
									{
										if (inObserveCount < 3)
										{
											Common.Log("Deblocking Screen -105  Retry  " + inObserveCount);
											continue;
										}
									}
									break;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Common.LogException(ex.ToString(), "AirSocket.DeblockingScreen");
				}
				break;
			}
			return blnSuccess;
		}

		private void SendFixationLenght(Socket vncSocket, byte[] arSendData)
		{
			int inOffsetLenght = 0;										// 記錄已做send流大小
			int inAllLenght = arSendData.Length;								// arSendData流大小
			while (inOffsetLenght < inAllLenght)
			{
				// Send may accept fewer bytes than asked, so the loop advances the offset until
				// the whole buffer has gone out.
				int inOffsetSend = vncSocket.Send(arSendData, inOffsetLenght, (int)(inAllLenght - inOffsetLenght), SocketFlags.None);
				inOffsetLenght += inOffsetSend;
			}
		}

		public void SendVncText(AirDevice dev, string strKey)
		{
			try
			{
				Socket vncSocket = null;
				if (!mDictVncSocket.TryGetValue(dev.DeviceID, out vncSocket))
				{
					return;
				}

				List<byte> listBuffer = new List<byte>();

				// Text packets have a different layout: the type appears once, followed by a
				// 4-byte UTF-8 byte count, then the bytes. The count is in bytes, not characters,
				// so "é" counts as 2.
				byte[] arType = IntToArByte((int)MouseType.MOUSE_TEXT);

				ListByteAddArByte(listBuffer, arType);

				byte[] arBufferSize = IntToArByte(Encoding.UTF8.GetByteCount(strKey));

				ListByteAddArByte(listBuffer, arBufferSize);

				byte[] arBuffer = StringToArByte(strKey);

				ListByteAddArByte(listBuffer, arBuffer);

				SendFixationLenght(vncSocket, listBuffer.ToArray());
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.SendVncText");
			}
		}
		private string ArByteToString(byte[] arByte)
		{
			return Encoding.UTF8.GetString(arByte);
		}

		private byte[] StringToArByte(string strString)
		{
			return Encoding.UTF8.GetBytes(strString);
		}

		/// <summary>
		/// Big-endian: the most significant byte goes first. For example, 258 becomes 00 00 01 02.
		/// Each shift pair isolates one byte and keeps the sign bits of negative values.
		/// </summary>
		private byte[] IntToArByte(int inInt)
		{
			byte[] arByte = new byte[4];
			arByte[3] = (byte)((inInt << 24) >> 24);
			arByte[2] = (byte)((inInt << 16) >> 24);
			arByte[1] = (byte)((inInt << 8) >> 24);
			arByte[0] = (byte)(inInt >> 24);
			return arByte;
		}

		private void ListByteAddArByte(List<byte> listByte, byte[] arByte)
		{
			if (arByte != null && arByte.Length > 0)
			{
				for (int i = 0; i < arByte.Length; i++)
				{
					listByte.Add(arByte[i]);
				}
			}
		}

		public void SendVncMouse(AirDevice dev, List<MouseEvent> listMouseEvent)
		{
			try
			{
				Socket vncSocket = null;
				if (!mDictVncSocket.TryGetValue(dev.DeviceID, out vncSocket))
				{
					return;
				}

				List<byte> listBuffer = new List<byte>();

				byte[] arType = IntToArByte((int)MouseType.MOUSE_EVENT); 

				// Each event is its own 20-byte record: type twice, event kind, X and Y. With no
				// events, an empty buffer is sent, and that send writes nothing.
				if (listMouseEvent != null && listMouseEvent.Count > 0)
				{
					foreach (var mouse in listMouseEvent)
					{
						ListByteAddArByte(listBuffer, arType);

						ListByteAddArByte(listBuffer, arType);

						ListByteAddArByte(listBuffer, IntToArByte(Convert.ToInt32(mouse.Type)));

						ListByteAddArByte(listBuffer, IntToArByte(mouse.Location.X));

						ListByteAddArByte(listBuffer, IntToArByte(mouse.Location.Y));
					}
				}
				SendFixationLenght(vncSocket, listBuffer.ToArray());
			}
			catch (Exception ex)
			{
				OnCloseVncSocketCallBack(dev);
				Common.LogException(ex.ToString(), "AirSocket.SendVncMouse");
			}
		}

		public void SendVncKeys(AirDevice dev, char ckey)
		{
			try
			{
				Socket vncSocket = null;
				if (!mDictVncSocket.TryGetValue(dev.DeviceID, out vncSocket))
				{
					return;
				}
				List<byte> listBuffer = new List<byte>();

				byte[] arType = IntToArByte((int)MouseType.MOUSE_KEY);

				ListByteAddArByte(listBuffer, arType);

				ListByteAddArByte(listBuffer, arType);

				// The char is sent as its UTF-16 code value in 4 bytes. For example, 'A' becomes
				// 00 00 00 41.
				ListByteAddArByte(listBuffer, IntToArByte(ckey));

				SendFixationLenght(vncSocket, listBuffer.ToArray());
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.SendVncMouse");
			}
		}

		public void SendVncFunctionKeys(AirDevice dev, MouseFunctionKey fkKey)
		{
			try
			{
				Socket vncSocket = null;
				if (!mDictVncSocket.TryGetValue(dev.DeviceID, out vncSocket))
				{
					return;
				}
				List<byte> listBuffer = new List<byte>();

				byte[] arType = IntToArByte((int)MouseType.MTYPE_KEY_MSG);

				ListByteAddArByte(listBuffer, arType);

				ListByteAddArByte(listBuffer, arType);

				ListByteAddArByte(listBuffer, IntToArByte((int)fkKey));

				SendFixationLenght(vncSocket, listBuffer.ToArray());
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.SendVncMouse");
			}
		}

		/// <summary>
		/// Appends with "?" the first time and "&amp;" after that. The value is not encoded, and
		/// both the ref argument and the return value receive the new URL.
		/// </summary>
		public string UrlAddParams(ref string strUrl, string strKey, string strValue)
		{
			string strFormat = "{0}?{1}={2}";
			if (strUrl.Contains("?"))
			{
				strFormat = "{0}&{1}={2}";
			}
			strUrl = string.Format(strFormat, strUrl, strKey, strValue);
			return strUrl;
		}

		private string getJsonContent(string strJson)
		{
			// base64 decode
			string sRet = string.Empty;
			if (!string.IsNullOrEmpty(strJson))
			{
				JsonObject jsonObject = JsonParser.ParseString(strJson);
				if (jsonObject != null)
				{
					if (jsonObject.ContainsKey("content"))
					{
						IJsonType bodyType = jsonObject["content"];
						if (bodyType.JsonTypeCode == JsonTypeCode.String)
						{
							sRet = jsonObject["content"].ToString();
							// The content field is Base64 of UTF-8 text that is also URL-encoded,
							// so it is decoded in that order. Bad Base64 throws to the caller's
							// catch.
							sRet = Encoding.UTF8.GetString(Convert.FromBase64String(sRet));
							sRet = HttpUtility.UrlDecode(sRet);
						}
					}
				}
			}
			return sRet;
		}
		// sms manager 
		private bool clearUnreadSMS(AirDevice dev, string strUrl)
		{
			bool blnSuccess = false;
			try
			{
				string strData = GetDataFromPhone(dev, strUrl, true);
				strData = getJsonContent(strData);
				if (!string.IsNullOrEmpty(strData))
				{
					JsonObject jsonObject = JsonParser.ParseString(strData);
					if (jsonObject != null)
					{
						if (jsonObject.ContainsKey("set_counts"))
						{
							// Success means at least one message was marked read. A thread with
							// nothing unread therefore reports false.
							blnSuccess = JsonGetValue.GetJsonInt(jsonObject, "set_counts") > 0;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocketSMS.ClearUnreadSMSGroup");
			}
			return blnSuccess;
		}

		public bool ClearUnreadSMSGroup(AirDevice dev, string groupId)
		{
			string strUrl = string.Format("/sdctl/sms/thread/readed/{0}", groupId);
			return clearUnreadSMS(dev, strUrl);
		}

		private int deleteSMS(AirDevice dev, string strUrl)
		{
			// -1 means no count was obtained. 0 means the phone reported that nothing was deleted.
			int inRet = -1;
			try
			{
				string strData = GetDataFromPhone(dev, strUrl, true);
				strData = getJsonContent(strData);
				if (!string.IsNullOrEmpty(strData))
				{
					JsonObject jsonObject = JsonParser.ParseString(strData);
					if (jsonObject != null)
					{
						if (jsonObject.ContainsKey("delcounts"))
						{
							inRet = JsonGetValue.GetJsonInt(jsonObject, "delcounts");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocketSMS.deleteSMS");
			}

			return inRet;
		}

		public int DeleteSMSGroup(AirDevice dev, string groupId)
		{
			string strUrl = string.Format("/sdctl/sms/del/thread/{0}", groupId);
			return deleteSMS(dev, strUrl);
		}

		public AirSMSGroupResult GetSMSGroup(AirDevice dev, int inCount, long longTime)
		{
			AirSMSGroupResult result = null;
			try
			{
				// Asks for entries strictly older than longTime by passing one less. For example,
				// a cursor of 1000 requests up to time 999.
				string strUrl = string.Format("/sdctl/sms/threadlist/?pcount={0}&time={1}", inCount, longTime - 1);
				string strData = GetDataFromPhone(dev, strUrl, true);
				strData = getJsonContent(strData);

				if (!string.IsNullOrEmpty(strData))
				{
					IJsonType jsonBody = JsonParser.ParseJson(strData);
					if (jsonBody != null &&
						jsonBody.JsonTypeCode == JsonTypeCode.Object)
					{
						JsonObject jBodyObject = jsonBody as JsonObject;

						result = new AirSMSGroupResult();
						result.Total = JsonGetValue.GetJsonInt(jBodyObject, "count");
						if (jBodyObject.ContainsKey("list"))
						{
							IJsonType jsonApk = jBodyObject["list"];
							if (jsonApk.JsonTypeCode == JsonTypeCode.Array)
							{
								JsonArray jApkArray = jsonApk as JsonArray;
								foreach (IJsonType ijData in jApkArray)
								{
									if (ijData.JsonTypeCode == JsonTypeCode.Object)
									{
										JsonObject jApkObject = ijData as JsonObject;
										AirSMSGroup tmpGroup = AirSMSGroup.ParseSMSGroup(jApkObject);

										// Threads sharing an Address are merged. The merged group
										// is still added to the list again, so the same object can
										// appear more than once.
										AirSMSGroup decodeGroup = result.ListSMSGroup.Find((obj) =>
											{
												return obj.Address == tmpGroup.Address;
											});
										if (decodeGroup != null)
										{
											decodeGroup.Add(tmpGroup);
										}
										else
										{
											decodeGroup = tmpGroup;
										}
										// On 4.4-and-up devices, unread counts are cleared after
										// the merge.
										if (GarroVik.tbCommon.IsDevice4_4Up(dev))
										{
											decodeGroup.UnReadMessageCount = 0;
										}

										result.ListSMSGroup.Add(decodeGroup);
										// MinTimestamp takes the smallest MaxTimestamp across the
										// groups, which gives the cursor for the next page.
										if (result.MinTimestamp > decodeGroup.MaxTimestamp)
										{
											result.MinTimestamp = decodeGroup.MaxTimestamp;
										}

									}
								}
							}
						}

						result.ListSMSGroup.Sort(mz ?? (mz = (i, q) => 
					                  {
					                  	// Never returns 0, so equal timestamps compare as 1. The
					                  	// sort is by ascending Timestamp.
					                  	return q.Timestamp > i.Timestamp ? -1 : 1;
					                  }));
						// A short page, fewer than inCount items, marks the end of the list.
						result.IsEnd = result.Count < inCount;
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocketSMS.GetSMSGroup");
			}
			return result;
		}

		private AirSMSMessageResult GetSMSMessage(AirDevice dev, AirSMSGroup sgGroup, int inCount, long longTime, int order)
		{

			AirSMSMessageResult result = null;
			try
			{
				// order 0 pages before longTime and 1 pages after it, as the wrappers below
				// choose.
				string strUrl = string.Format("/sdctl/sms/thread/{0}?pcount={1}&time={2}&order={3}&mode=0&sid=0", sgGroup.GroupId, inCount, longTime, order);
				string strData = GetDataFromPhone(dev, strUrl, true);
				strData = getJsonContent(strData);
				if (!string.IsNullOrEmpty(strData))
				{
					IJsonType jsonBody = JsonParser.ParseJson(strData);
					if (jsonBody != null &&
						jsonBody.JsonTypeCode == JsonTypeCode.Object)
					{
						JsonObject jBodyObject = jsonBody as JsonObject;

						result = new AirSMSMessageResult();

						result.GroupId = JsonGetValue.GetJsonInt(jBodyObject, "thread_id");
						result.Order = JsonGetValue.GetJsonInt(jBodyObject, "order");
						result.Total = JsonGetValue.GetJsonInt(jBodyObject, "count");
						result.SelectTimestamp = JsonGetValue.GetJsonLong(jBodyObject, "time");
						result.SelectMessageId = JsonGetValue.GetJsonInt(jBodyObject, "sid");
						if (jBodyObject.ContainsKey("list"))
						{
							IJsonType jsonApk = jBodyObject["list"];
							if (jsonApk.JsonTypeCode == JsonTypeCode.Array)
							{
								JsonArray jApkArray = jsonApk as JsonArray;
								foreach (IJsonType ijData in jApkArray)
								{
									if (ijData.JsonTypeCode == JsonTypeCode.Object)
									{
										JsonObject jApkObject = ijData as JsonObject;
										SMSMessage smsMsg = SMSMessage.Convert(jApkObject);
										result.ListSMSMessage.Add(smsMsg);
										if (result.MinTimestamp > smsMsg.Timestamp)
										{
											result.MinTimestamp = smsMsg.Timestamp;
										}
									}
								}
								result.ListSMSMessage.Sort(na ?? (na = (i, q) =>
								                                                    {
								                                                    	return q.Timestamp > i.Timestamp ? -1 : 1;
								                                                    }));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.GetSMSMessage");
			}
			return result;
		}

		public void SendMessageOpStat(AirDevice dev, AirErrorCode code)
		{
			if (dev == null)
			{
				return;
			}
			string strComments = string.Empty;
			switch (code)
			{
				case AirErrorCode.SMSManageSendSMS:
					strComments = "send sms from sms manager.";
					break;
				case AirErrorCode.SMSNotifySendSMS:
					strComments = "send sms from sms notity.";
					break;
                case AirErrorCode.SMSSendSMSSucceed:
                    strComments = "sms success from device.";
                    break;
			}
			// UnSet is never reported. Other codes not listed above are still sent, but with an
			// empty comment.
			if (code != AirErrorCode.UnSet)
			{
                AirDataCollector.SendDeviceOpStat("2", false, code, mUser, dev, strComments, dev.Status == AirDeviceStatus.WAN);
			}
		}

		public AirSMSMessageResult GetSMSMessageBefore(AirDevice dev, AirSMSGroup sgGroup, int inCount, long longTime)
		{
			return GetSMSMessage(dev, sgGroup, inCount, longTime, 0);
		}

		public AirSMSMessageResult GetSMSMessageAfter(AirDevice dev, AirSMSGroup sgGroup, int inCount, long longTime)
		{
			return GetSMSMessage(dev, sgGroup, inCount, longTime, 1);
		}

	}
}
