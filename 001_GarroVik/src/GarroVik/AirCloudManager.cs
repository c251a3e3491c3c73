/*
 * A process-wide registry that holds one AirCloudAdapter per device, created lazily behind the
 * Shares singleton. Start and Cancel look up or create the device's adapter and forward the call
 * to it, and OnCallBack relays adapter reports to CallBack subscribers. The manager registers on
 * EventBus, so an UnbindDeviceEventArgs post removes and disposes that device's adapter. Dispose
 * runs on the main thread, disposes the adapters, clears the list and resets the singleton so the
 * next Shares access builds a new manager.
 */
using System;
using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
	public class AirCloudManager : NSObject
	{
		public event AirCloudEventHandler CallBack;
		private static AirCloudManager _manager;
		private readonly List<AirCloudAdapter> _lstCloud;
		private static readonly object _locker = new object();

		public static AirCloudManager Shares
		{
			get
			{
				// Double-checked locking, so only the first concurrent callers take the lock.
				if (_manager == null)
				{
					lock (_locker)
					{
						if (_manager == null)
						{
							_manager = new AirCloudManager();
						}
					}
				}
				return _manager;
			}
		}

		private AirCloudManager()
		{
			this._lstCloud = new List<AirCloudAdapter>();
			// EventBus finds OnEvent by reflection, so the unbind handler below needs no explicit
			// subscription.
			EventBus.Shares.Register(this);
		}

		public void Start(AirDevice dev, long uts, long vdouts, int isAuto = 0)
		{
			if (dev == null)
			{
				return;
			}
			GetItem(dev).Start(uts, vdouts, isAuto);
		}

		public void Cancel(AirDevice dev, int isAuto = 0)
		{
			if (dev == null)
			{
				return;
			}
			// The cancellation is reported as coming from the phone side.
			GetItem(dev).Cancel(AirCloudCancelEnum.Phone, isAuto);
		}

		public new void Dispose()
		{
			if (!NSThread.IsMain)
			{
				// Re-queued onto the main thread, and this call returns at once without waiting
				// for it.
				this.BeginInvokeOnMainThread(this.Dispose);
				return;
			}
			EventBus.Shares.Unregister(this);
			if (this._lstCloud != null && this._lstCloud.Count > 0)
			{
				foreach (var cloud in this._lstCloud)
				{
					cloud.Dispose();
				}
				lock (this._lstCloud)
				{
					this._lstCloud.Clear();
				}
			}
			_manager = null;
			base.Dispose();
		}

		public void Remove(string deviceId)
		{
			try
			{
				if (this._lstCloud != null)
				{
					lock (this._lstCloud)
					{
						var airCloudAdapter = this._lstCloud.Find(aa => aa != null && aa.Device.Equals(deviceId));
						if (airCloudAdapter != null)
						{
							// Disposed while still listed, under the lock, so that its view's Dispose
							// finds it (GetItem would otherwise make a new adapter for the device);
							// removed after.
							airCloudAdapter.Dispose();
							this._lstCloud.RemoveAll(aa => aa != null && aa.Device.Equals(deviceId));
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirCloudManager.Remove");
			}

		}

		public void OnEvent(UnbindDeviceEventArgs e)
		{
			if (e.Device != null)
			{
				this.Remove(e.Device.DeviceID);
			}
		}

		public AirCloudAdapter GetItem(AirDevice dev)
		{
			AirCloudAdapter mgr = null;
			lock (this._lstCloud)
			{
				try
				{

					// A lookup exception is logged and treated as not found, so a new adapter is
					// then created for the device.
					mgr = this._lstCloud.Find(aa => aa != null && aa.Device.Equals(dev));
				}
				catch (Exception e)
				{
					Log.Information("AirCloudManager.GetItem->{0}", e.ToString());
				}
				// Find-or-create happens under one lock, so concurrent callers for the same device
				// share one adapter.
				if (mgr == null)
				{
					mgr = new AirCloudAdapter(dev);
					this._lstCloud.Add(mgr);
				}
			}
			return mgr;

		}

		public void OnCallBack(AirCloudCallbackEventArgs e)
		{
			// With no subscribers the report is dropped.
			if (CallBack != null)
			{
				CallBack(e);
			}
		}


	}
}
