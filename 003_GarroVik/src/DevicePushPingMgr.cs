using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GarroVik
{
	/// <summary>
	/// Pings each device PingDeviceMax times, then once more with the offline expiry, then stops
	/// pinging it. With PingDeviceMax 3, counts 0 to 2 send plain pings, count 3 sends the expiry
	/// ping and count 4 is skipped. The thread ends when every device is done.
	/// </summary>
	public class DevicePushPingMgr
	{
		AirPushConfig mConfig;
		AirSocket mAPI;
		Dictionary<AirDevice, int> mDevices;
		object mLock;
		public DevicePushPingMgr(AirPushConfig config, AirSocket socket)
		{
			mDevices = new Dictionary<AirDevice, int>();
			mLock = new object();
			mConfig = config;
			mAPI = socket;
			foreach (var dev in mAPI.UserDevices.ToArray())
			{
				mDevices[dev] = 0;
			}
		}
		public void Start()
		{
            if (ThreadManager.Shares.IsAlive("thread_DevicePushPingMgr"))
            {
                return;
            }
            // Only one ping thread runs under this name. AddDevice calls this to restart it after
            // it has ended.
            ThreadManager.Shares.Add("thread_DevicePushPingMgr", new ThreadStart(threadPingDevice), null);
        }
		public void Stop()
		{
			try
			{
				lock (mLock)
				{
					mDevices.Clear();
				}
                ThreadManager.Shares.Abort("thread_DevicePushPingMgr", "");
            }
			catch (Exception ex) {
                Log.Warning(ex, "isth-[Ping-Exception] - stop thread error!");
            }
        }
		void threadPingDevice()
		{
			try
			{
				while (true)
				{
					lock (mLock)
					{
						// The filtered key list is copied once, under the lock.
						var devices = mDevices.Keys.Where(a => mDevices[a] < mConfig.PingDeviceMax + 1).ToList();
						if (devices.Count() == 0)
							break;
						try
						{
							foreach (var dev in devices) 
							{
								if (mDevices[dev] < mConfig.PingDeviceMax)
								{
									mAPI.SendPushPingCmd(dev);
								}
								else if (mDevices[dev] < mConfig.PingDeviceMax + 1)
								{
									mAPI.SendPushPingCmd(dev, mConfig.PingDeviceOfflineExpire);
								}
								mDevices[dev] += 1;
							}
						}
                        catch (ThreadAbortException) { 
                        }
                        catch (Exception ex)
						{
                            Log.Warning(ex, "isth-[Ping-Exception] - ping device");
						}
					}
                    // Waiting outside the lock lets AddDevice and RemoveDevice go ahead between
                    // rounds.
                    SeldeVia.Utility.WaitSeconds(mConfig.PingDeviceInterval);
                }
            }
			catch (ThreadAbortException) { 
			}
			catch (Exception ex) {
                Log.Warning(ex, "isth-[Ping-Exception] - ping device");
            }
        }
		public void AddDevice(AirDevice dev)
		{
			lock (mLock)
			{
				// Setting the count to 0 restarts the full ping cycle for a device already in the
				// list.
				mDevices[dev] = 0;
			}
            Start();
        }
		public void RemoveDevice(AirDevice dev)
		{
			lock (mLock)
			{
				if (mDevices.ContainsKey(dev))
				{
					mDevices.Remove(dev);
				}
			}
		}
	}
}
