/*
 * Sends repeated push pings to each of the user's devices on a background thread, keeping a
 * per-device count that ends the pinging after a limit. The constructor seeds every device of the
 * socket's user with a count of zero. Start launches the loop, RemoveDevice drops one device, and
 * Stop clears the table and aborts the thread. Ping passes and removals share one lock around the
 * table.
 */
using System;
using System.Threading;
using System.Diagnostics;
using WebSocket4Net;
using Newtonsoft.Json;
using System.Collections.Generic;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class DevicePushPingMgr
    {
        AirPushConfig mConfig;
        AirSocket mSocket;
        Thread mPingThead;
        /// <summary>
        /// 保存device 对应ping的次数
        /// </summary>
        Dictionary<AirDevice, int> mDevicesToPush = new Dictionary<AirDevice, int>();
        object mLock = new object();
        public DevicePushPingMgr(AirPushConfig config, AirSocket socket)
        {
            mConfig = config;
            mSocket = socket;
            foreach (var item in mSocket.User.Devices)
            {
                mDevicesToPush[item.Value] = 0;
            }
        }
        public void Start()
        {
            // A new thread is created only when none exists or the last one has stopped, so
            // repeated Start calls do not run two loops.
            if (this.mPingThead == null || this.mPingThead.ThreadState == System.Threading.ThreadState.Stopped)
            {
                this.mPingThead = new Thread(ThreadPing);
                this.mPingThead.IsBackground = true;
                this.mPingThead.Start();
            }
        }
         public void Stop()
        {
            try
            {
                mDevicesToPush.Clear();
                // Abort raises ThreadAbortException inside ThreadPing, whose outer catch logs it
                // before the thread ends.
                mPingThead.Abort();
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }
        }
        /// <summary>
        /// 启动ping的状态
        /// </summary>
        void ThreadPing()
        {
            try
            {
                // Each pass pings under the lock and then waits PingDeviceInterval outside it, so
                // RemoveDevice can take the lock between passes.
                while (true)
                {
                    Monitor.Enter(mLock);
                    try
                    {
                        // The keys are copied first because the loop writes counts back into the
                        // same dictionary while walking it.
                        List<AirDevice> lstSocket = new List<AirDevice>();
                        lstSocket.AddRange(mDevicesToPush.Keys);
                        foreach (AirDevice item in lstSocket)
                        {
                            // Counts below PingDeviceMax send a plain ping, a count equal to
                            // PingDeviceMax sends one ping with PingDeviceOfflineExpire, and
                            // higher counts send nothing. With PingDeviceMax 3, a device gets
                            // three plain pings, one expiring ping, then none.
                            if ( mDevicesToPush[item] < mConfig.PingDeviceMax)
                            {
                                mSocket.SendPushPing(item);
                                mDevicesToPush[item] = mDevicesToPush[item] + 1;
                            }
                            else if (mDevicesToPush[item] < mConfig.PingDeviceMax + 1)
                            {
                                mSocket.SendPushPing(item, mConfig.PingDeviceOfflineExpire);
                                mDevicesToPush[item] = mDevicesToPush[item] + 1;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "ThreadPing");
                    }
                    finally
                    {
                        Monitor.Exit(mLock);
                    }
                    quameVik.CoreFoundation.Utility.WaitSeconds(mConfig.PingDeviceInterval);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ThreadPing");
            }
        }
        /// <summary>
        /// Taking the lock keeps a removal from interleaving with a ping pass.
        /// </summary>
        public void RemoveDevice(AirDevice dev)
        {
            Monitor.Enter(mLock);
            if (mDevicesToPush.ContainsKey(dev))
            {
                mDevicesToPush.Remove(dev);
            }
            Monitor.Exit(mLock);


        }


    }
}
