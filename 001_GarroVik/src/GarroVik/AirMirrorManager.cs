/*
 * Keeps a single process-wide registry of mirror view controllers, one per device. The lazily
 * created Shares singleton holds the list. GetItem finds or creates a device's controller, and the
 * Remove overloads close it and drop it from the list.
 */
using System;
using System.Collections.Generic;
using AppKit;

namespace GarroVik
{
		public class AirMirrorManager
		{
				private static AirMirrorManager _manager;
				private static readonly object _objLocker = new object();
				AirSocket _socket = AirSocket.Shares;
				private List<AirMirrorViewController> _lstAirMirror;

				public static AirMirrorManager ShareInstance { get { return Shares; } }

				public static AirMirrorManager Shares
				{
						get
						{
								lock (_objLocker)
								{
										// The lock makes sure only one manager is ever created,
										// even when several threads ask for it at once.
										if (_manager == null)
										{
												_manager = new AirMirrorManager();
										}
								}
								return _manager;
						}
				}

				public AirMirrorViewController GetItem(AirDevice dev, string windowTitle = "", bool createWhenNotExists = true, EventHandler createInitial = null)
				{
						// Remote-support devices are matched by RunTimestamp and all other devices
						// by Equals. Find returns the first match.
						var item = dev.IsRemoteSupport ? Items.Find(aa => { return aa.Device.RunTimestamp == dev.RunTimestamp; }) :
								Items.Find(aa => { return (aa.Device.Equals(dev)); });

						if (createWhenNotExists && item == null)
						{
								item = new AirMirrorViewController(dev, windowTitle);
								Items.Add(item);
								// The callback receives the new controller as its sender, and only
								// when a controller was just created. It is not called when an
								// existing one is returned.
								createInitial?.Invoke(item, EventArgs.Empty);
						}

						return item;
				}
				public List<AirMirrorViewController> Items
				{
						get
						{
								if (_lstAirMirror == null)
								{
										_lstAirMirror = new List<AirMirrorViewController>();
								}
								return _lstAirMirror;
						}
				}

				public void Remove(AirDevice device, bool close = true)
				{
						// If the list was never created, no controller exists, so there is nothing
						// to close or remove.
						if (_lstAirMirror != null)
						{
								var item = device.IsRemoteSupport ? Items.Find(aa => { return aa.Device.RunTimestamp == device.RunTimestamp; }) :
								Items.Find(aa => { return aa.Device.Equals(device.DeviceID); });
								if (item != null)
								{
										if (close)
										{
												// The controller is closed before it leaves the
												// list, so it is still registered while WhenClose
												// runs.
												item.WhenClose(false, "AirMirrorManager.Rmove");
										}
										Items.Remove(item);
								}
						}
				}
				public void Remove(string devId, bool close = true, bool isDispose = false)
				{
						if (_lstAirMirror != null)
						{
								var item = Items.Find(aa => { return aa.Device.Equals(devId); });
								if (item != null)
								{
										if (close)
										{
												item.WhenClose(false, "AirMirrorManager.Remove");
										}
										Items.Remove(item);
								}
						}
				}
		}
}
