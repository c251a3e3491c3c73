/*
 * Keeps one AirIMEViewController per device behind the Shares singleton and tears them down when a
 * device is unbound. GetAirIME finds or creates a device's controller, StartIME starts it, and
 * Remove stops and disposes it, taking it out of the list unless removeItem is false. The manager
 * registers on EventBus so UnbindDeviceEventArgs reaches OnEvent. Dispose stops the controllers on
 * the main thread and resets the singleton.
 */
using System;
using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
	public class AirIMEManager : NSObject
	{
		private readonly List<AirIMEViewController> _lstAirIME = new List<AirIMEViewController>();
		private static AirIMEManager _instance = null;
		private static readonly object _locker = new object();

        public AirIMEManager()
		{
			EventBus.Shares.Register(this);
		}

		public new void Dispose()
		{
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => { this.Dispose(); });
				return;
			}
			EventBus.Shares.Unregister(this);
			if (_lstAirIME.Count > 0)
			{
				lock (_lstAirIME)
				{
					foreach (var ime in _lstAirIME)
					{
						// removeItem is false because the list is being enumerated, and removing
						// inside the foreach would throw InvalidOperationException; the list is
						// cleared afterwards instead.
						Remove(ime.Device.DeviceID, manualClose: false, removeItem: false);
					}
					_lstAirIME.Clear();
				}
			}
			_instance = null;
			base.Dispose();
		}

		public static AirIMEManager Shares
		{
			get
			{
				if (_instance == null)
				{
					lock (_locker)
					{
						if (_instance == null)
						{
							_instance = new AirIMEManager();
						}
					}
				}
				return _instance;
			}
		}

		public void OnEvent(UnbindDeviceEventArgs e)
		{
			// An unbind is not a manual close; the controller is stopped, disposed and removed.
			Remove(e.Device.DeviceID, false, true);
		}

		public AirIMEViewController GetAirIME(AirDevice dev)
		{
			var ime = this._lstAirIME.Find(aa => aa != null && aa.Device.Equals(dev));
			if (ime == null)
			{
				ime = new AirIMEViewController(dev);
				lock (_lstAirIME)
				{
					_lstAirIME.Add(ime);
				}
			}
			return ime;
		}

		public void StartIME(AirDevice dev)
		{
			GetAirIME(dev).Start();
		}

		public void Remove(string devId, bool manualClose, bool removeItem = true)
		{
			try
			{
				if (this._lstAirIME == null)
				{
					return;
				}
				lock (_lstAirIME)
				{
					var airIme = _lstAirIME.Find(aa => aa != null && aa.Device.Equals(devId));
					if (airIme != null)
					{
						// Stop runs before Dispose, and manualClose is passed on unchanged.
						airIme.Stop(manualClose);
						airIme.Dispose();
						if (removeItem)
						{
							// The same thread already holds this lock, and Monitor allows
							// re-entry, so this does not block.
							lock (_lstAirIME)
							{
								_lstAirIME.Remove(airIme);
							}
						}

					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirIMEManager.Remove");
			}

		}

		public bool HasAirIME(AirDevice dev)
		{
			return _lstAirIME.Exists(aa => aa != null && aa.Device.Equals(dev));
		}

	}
}
