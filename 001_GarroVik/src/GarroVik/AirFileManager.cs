/*
 * Keeps one AirFileAdapter per device, in a single shared instance reached through Shares. GetItem
 * finds or creates an adapter under a lock on _lstItems. The manager registers itself with
 * EventBus when it is built, so an UnbindDeviceEventArgs reaching OnEvent removes and disposes
 * that device's adapter. Dispose always runs on the main thread: it unregisters, disposes every
 * adapter, empties the list and clears the shared instance. CallBack passes AirFileOperateArgs on
 * to its subscribers.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using System.Security.Cryptography;

namespace GarroVik
{
    public class AirFileManager: NSObject
	{
		static AirFileManager _instance;
		static readonly object _locker = new object();

		/// <summary>
		/// The null check runs a second time inside the lock, so two threads that hit the first
		/// access together still create only one instance.
		/// </summary>
		public static AirFileManager Shares
			{
				get
				{
					if (_instance == null)
					{
						lock (_locker)
						{
							if (_instance == null)
							{
                            _instance = new AirFileManager();
							}
						}
					}
					return _instance;
				}
			}

		readonly List<AirFileAdapter> _lstItems = new List<AirFileAdapter>();
        public AirFileManager()
		{
			EventBus.Shares.Register(this);
            }

		public void Dispose()
		{
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() =>
				{
                    this.Dispose();
					});
				return;
			}
			EventBus.Shares.Unregister(this);
			if (_lstItems != null && _lstItems.Count > 0)
			{
				foreach (var enty in _lstItems)
				{
					enty.Dispose();
				}
				lock (_lstItems)
				{
					_lstItems.Clear();
				}
			}
			// Clearing the field lets the next Shares access build and register a fresh manager.
			_instance = null;
			base.Dispose();
		}


		public event AirFileDownloadHandler CallBack;
		public void OnCallBack(AirFileOperateArgs e)
		{
			if (CallBack != null)
			{
				CallBack(e );
			}
		}

		public void OnEvent(UnbindDeviceEventArgs e)
		{
			if (e.Device != null)
			{
				this.Remove(e.Device.DeviceID);
			}
		}


		/// <summary>
		/// 取得该设备的AirFileAdapter，如果没有则新创建一个并缓存起来
		/// </summary>
		/// <returns>The item.</returns>
		/// <param name="dev">Dev.</param>
		public AirFileAdapter GetItem(AirDevice dev)
		{
			AirFileAdapter item = null;
			lock (_lstItems)
			{
				Log.Debug("AirFileManager.GetItem->{0}",dev.Info);
				// Adapters are matched by device equality. A match has its Device replaced with
				// the newer object; otherwise a new adapter is created and cached.
				item = _lstItems.Find(aa => { return aa != null && aa.Device.Equals(dev); });
				if (item == null)
				{
					item = new AirFileAdapter (dev);
					_lstItems.Add(item);
				}
				else
					item.Device = dev;
			}

			return item;
		}

		public void Remove(string deviceId)
		{
			try{
				lock (_lstItems )
				{
					var item = _lstItems.Find(aa => { return aa != null && aa.Device.Equals (deviceId); });
					if (item != null ) {
						_lstItems.RemoveAll (aa => { return aa != null && aa.Device.Equals (deviceId); });
						item.Dispose ();
					}
				}
			}
			catch(Exception ex)
			{
				Log.Warning(ex,"AirFileManager.Remove");
			}
        }
    }

	
}
