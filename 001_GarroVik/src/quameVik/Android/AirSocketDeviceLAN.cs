/*
 * Keeps one LAN WebSocket per Android device, keyed by DeviceID in a static dictionary, and
 * forwards the SMS events it receives to a single shared AirSocket. InitWebSocketEvents opens a
 * connection unless one for that device is already open or connecting. The Closed handler detaches
 * the socket and drops its entry so the next call reconnects, and ClearWebSoketEvents closes and
 * forgets all of them. Incoming text is split into JSON frames whose event name picks the
 * AirSocket method to call.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class AirSocketDeviceLAN
    {
        #region 属性

        /// <summary>
        /// Shared receiver for every device's SMS events; it is only replaced when
        /// InitWebSocketEvents gets a non-null socket, so it must have been set at least once
        /// before a message arrives.
        /// </summary>
        static AirSocket mSocket;
        /// <summary>
        /// Holds at most one instance per DeviceID; entries are overwritten on reconnect and
        /// removed when a socket closes.
        /// </summary>
        static Dictionary<string, AirSocketDeviceLAN> mDicAirSocketDeviceLAN = new Dictionary<string, AirSocketDeviceLAN>();

        private AirDevice mDevice;
        private WebSocket mWebSocket;

        #endregion

        #region 构造函数
        public AirSocketDeviceLAN()
		{
		}

        #region 短信WebSocket
        #region 开启事件监听

        /// <summary>
        /// 开启事件监听
        /// </summary>
        public static void InitWebSocketEvents(AirSocket mSocket, AirDevice dev)
        {
            if (mSocket != null)
            {
                // The parameter shadows the static field, hence the class-qualified name.
                AirSocketDeviceLAN.mSocket = mSocket;
            }
            AirSocketDeviceLAN mAirSocketDevice = null;
            // An existing entry whose socket is open or connecting ends the call; a closed or
            // closing one falls through and is replaced.
            if (mDicAirSocketDeviceLAN.TryGetValue(dev.DeviceID, out mAirSocketDevice) && mAirSocketDevice.mWebSocket != null)
            {
                if (mAirSocketDevice.mWebSocket.State == WebSocketState.Open ||
                mAirSocketDevice.mWebSocket.State == WebSocketState.Connecting)
                {
                    return;
                }
            }
            mAirSocketDevice = new AirSocketDeviceLAN();
            mAirSocketDevice.mDevice = dev;
            mAirSocketDevice.mWebSocket = new WebSocket(string.Format("ws://{0}:{1}/{2}", dev.NetOption.IPAddress, dev.NetOption.SocketPort, dev.Token7bbLAN), string.Empty);

            mAirSocketDevice.mWebSocket.Opened -= new EventHandler(mAirSocketDevice.mWebSocket_Opened);
            mAirSocketDevice.mWebSocket.Opened += new EventHandler(mAirSocketDevice.mWebSocket_Opened);
            mAirSocketDevice.mWebSocket.Closed -= new EventHandler(mAirSocketDevice.mWebSocket_Closed);
            mAirSocketDevice.mWebSocket.Closed += new EventHandler(mAirSocketDevice.mWebSocket_Closed);
            mAirSocketDevice.mWebSocket.Error -= new EventHandler<ErrorEventArgs>(mAirSocketDevice.mWebSocket_Error);
            mAirSocketDevice.mWebSocket.Error += new EventHandler<ErrorEventArgs>(mAirSocketDevice.mWebSocket_Error);
            mAirSocketDevice.mWebSocket.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(mAirSocketDevice.mWebSocket_MessageReceived);
            mAirSocketDevice.mWebSocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(mAirSocketDevice.mWebSocket_MessageReceived);

            // Handlers are attached before Open so the Opened event cannot be missed. The entry is
            // stored right after, while the socket may still be connecting, which the check above
            // treats as busy.
            mAirSocketDevice.mWebSocket.Open();

            mDicAirSocketDeviceLAN[dev.DeviceID] = mAirSocketDevice;
        }
        public static void ClearWebSoketEvents()
        {
            if (mDicAirSocketDeviceLAN != null && mDicAirSocketDeviceLAN.Count > 0)
            {
                // RemoveWebSocketEvents detaches Closed before closing, so no Closed handler
                // removes entries while this loop enumerates the dictionary.
                foreach (AirSocketDeviceLAN mAirSocketLAN in mDicAirSocketDeviceLAN.Values)
                {
                    mAirSocketLAN.RemoveWebSocketEvents();
                }
                mDicAirSocketDeviceLAN.Clear();
            }
        }
        #endregion

        #region WebSocket事件

        void mWebSocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Frames are joined by the (][) separator, and empty pieces are dropped. Example: a
            // message "A(][)B" yields "A" and "B", each parsed as its own JSON object.
            string[] mArrMessage = e.Message.Split(new string[] { "(][)" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string strMessage in mArrMessage)
            {
                if (string.IsNullOrEmpty(strMessage))
                {
                    return;
                }
                JsonObject mJsonData = JsonParser.ParseString(strMessage);
                if (mJsonData != null && mJsonData.ContainsKey("event"))
                {
                    string actionName = string.Empty;
                    actionName = JsonGetValue.GetJsonString(mJsonData, "event");
                    JsonObject jsonParam = (JsonObject)mJsonData["data"];
                    // Event names match without regard to case. sms_sendresult and sms_changed
                    // both go to RecvSMSSendResult, sms_received goes to ReceivedSMS, and any
                    // other name is ignored.
                    if (actionName.Equals("sms_sendresult", StringComparison.OrdinalIgnoreCase))
                    {
                        mSocket.RecvSMSSendResult(mDevice, jsonParam);
                    }
                    else if (actionName.Equals("sms_received", StringComparison.OrdinalIgnoreCase))
                    {
                        mSocket.ReceivedSMS(mDevice, jsonParam);
                    }
                    else if (actionName.Equals("sms_changed", StringComparison.OrdinalIgnoreCase))
                    {
                        mSocket.RecvSMSSendResult(mDevice, jsonParam);
                    }
                }
            }
        }

        void mWebSocket_Error(object sender, ErrorEventArgs e)
        {
            Common.LogException(e.Exception.ToString(), "AirSocketSMS.mWebSocket_Error");
        }

        void mWebSocket_Opened(object sender, EventArgs e)
        {
            Common.Log(string.Format("SMS--> WebSocket Opened"));
        }

        void mWebSocket_Closed(object sender, EventArgs e)
        {
            // Detaches and clears this connection, then removes its entry so a later
            // InitWebSocketEvents call opens a new socket.
            RemoveWebSocketEvents();
            if (mDicAirSocketDeviceLAN.ContainsKey(mDevice.DeviceID))
            {
                mDicAirSocketDeviceLAN.Remove(mDevice.DeviceID);
            }
        }
        #endregion

        #region 关闭WebSocket连接

        /// <summary>
        /// 关闭WebSocket连接
        /// </summary>
        private void RemoveWebSocketEvents()
        {
            if (mWebSocket != null)
            {
                // Handlers are removed first so the close below does not run mWebSocket_Closed for
                // this instance.
                mWebSocket.Opened -= new EventHandler(mWebSocket_Opened);
                mWebSocket.Closed -= new EventHandler(mWebSocket_Closed);
                mWebSocket.Error -= new EventHandler<ErrorEventArgs>(mWebSocket_Error);
                mWebSocket.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(mWebSocket_MessageReceived);
            }
            try
            {
                // Only an open or connecting socket is closed; any exception from Close is logged,
                // and the reference is still cleared in finally.
                if (mWebSocket.State == WebSocketState.Open || mWebSocket.State == WebSocketState.Connecting)
                {
                    mWebSocket.Close();
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocketSMS.RemoveWebSocketEvents");
            }
            finally
            {
                mWebSocket = null;
            }
        }
        #endregion
        #endregion

        #endregion
    }
}
