using System;
using System.Linq;
using System.Reflection;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// tbTableView için delege sınıfımızdır.
	/// </summary>
	public class tbTableViewDelegateForDevicesEx : tbTableViewDelegate
	{
	    #region Constructor

	    /// <summary>
	    /// True while a device refresh runs; it decides whether the group row's refresh button
	    /// shows the spinner or the still icon.
	    /// </summary>
	    private bool _isRefreshDevices = false;
        /// <summary>
        /// tbTableViewDelegateForDevicesEx class constructor.
		/// </summary>
		/// <param name="tableView">The NSTableView baglanacagi</param>
		public tbTableViewDelegateForDevicesEx (NSTableView tableView) 
		{
			_tableView = tableView;
            // Keeps the table from drawing a focus ring around the list.
            _tableView.FocusRingType = NSFocusRingType.None;
		}

	    public tbTableViewDelegateForDevicesEx(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange) : this(tableView)
	    {
	        SelectionDidChangeEvent = selectionDidChange;
	    }
	    #endregion

        #region Public Methods
        
		/// <summary>
		/// Builds the row view for a device row, keyed by DeviceID so each device reuses its own
		/// row view.
		/// </summary>
		public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
		{
			NSView	result = null;
			try {
                if (tableView.DataSource == null) {
                    return null;
                }
                TBTableViewDataSourceForDevices ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				if (ds == null || row >= ds.Count || row >= tableView.RowCount) {
					return null;
				}
                AirDevice dev = ds.Items[(int)row];
                string identify = dev.DeviceID;

                TBTableRowView rowview = null;
				result = tableView.MakeView (identify, tableView);
				if (result == null) {
					rowview = new TBTableRowView ();
					result = rowview;
				} else {
					rowview = result as TBTableRowView;
				}
				rowview.Reset ();
				// Group rows draw the group background; Reset first clears the flags of the device
				// this view showed before.
				rowview.AllowsDrawGroupBackground = dev.IsGroupRow;
				rowview.IsGroupRow = dev.IsGroupRow;
                result.Identifier = identify;
			} catch(Exception ex) {
				Log.Warning (ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
			}
			if (result == null) {
				return null;
			}
			return result as TBTableRowView;
		}

	    /// <summary>
	    /// Fills a reused device cell; each subview is set only if the cell layout has one with
	    /// that identifier.
	    /// </summary>
	    private void getViewForItem(NSTableCellView rowView, AirDevice dev, nint row)
		{
		    string deviceName = dev.DisplayName;

		    // Valid nearby devices get their description in brackets, e.g. "Phone (desc)".
		    if (dev.IsValid && dev.TransferFrom == AirTransferFrom.Nearby)
		    {
		        deviceName += $" ({dev.DisplayDescription})";
		    }

		    bool isAndroid = dev.DeviceType == AirDeviceType.Android;

            // Cihazin ismini gosterecek Label
		    var v1 = rowView.GetSubViewForIdentifier("name")?.ToObject<tbILabel>();
		    if (v1 != null)
		    {
		        // Android rows show the name in "devicename" together with the status label; other
		        // rows use "name".
		        v1.Hidden = isAndroid;

		        // Cihazin ismini yaziyoruz.
		        v1.StringValue = deviceName;
		        v1.SetValue(deviceName);

		        // Cihazin ismi cok uzun oldugunda
		        if (v1.AttributedStringValue.Size.Width > v1.Frame.Width)
		        {
		            v1.ToolTip = deviceName;
		        }

		        v1.NormalTextColor = ThemeColor.BlackTextColor;
		        v1.SelectedTextColor = ThemeColor.White;

		        //refresh control
		        v1.NeedsDisplay = true;
		    }

            // Android'in ismi icin Label
		    var v2 = rowView.GetSubViewForIdentifier("devicename")?.ToObject<tbILabel>();
		    if (v2 != null)
		    {
		        v2.Hidden = !isAndroid;

		        // Cihazin ismini yaziyoruz.
		        v2.StringValue = deviceName;
		        v2.SetValue(deviceName);

		        v2.NormalTextColor = ThemeColor.BlackTextColor;
		        v2.SelectedTextColor = ThemeColor.White;

		        //refresh control
		        v2.NeedsDisplay = true;

		        // Cihazin ismi cok uzun oldugunda
		        if (v2.AttributedStringValue.Size.Width > v2.Frame.Width)
		        {
		            v2.ToolTip = deviceName;
		        }
		    }

            // Status
		    var v3 = rowView.GetSubViewForIdentifier("devicestatus")?.ToObject<tbILabel>();
		    if (v3 != null)
		    {
		        v3.Hidden = !isAndroid;

		        v3.SetValue(dev.StatusToolTip);
		        v3.NormalTextColor = ThemeColor.GrayTextColor;
		        v3.SelectedTextColor = ThemeColor.GrayTextColor;

		        //refresh control
		        v3.NeedsDisplay = true;
		    }


            // Cihaz ikonu
		    var v4 = rowView.GetSubViewForIdentifier("deviceimage")?.ToObject<NSImageView>();
		    if (v4 != null)
		    {
		        v4.Hidden = false;
		        v4.ToolTip = string.Empty;
                // setting image
                if (!dev.IsValid) {
					var sn = string.Empty;
					switch (dev.TransferFrom) {
					case AirTransferFrom.Home:
						sn = "icon_home.png";
						break;
					case AirTransferFrom.Nearby:
						sn = "icon_nearby.png";
						break;
					case AirTransferFrom.Friend:
						sn = "icon_friend.png";
						break;
					case AirTransferFrom.Transfer:
						sn = "icon_device_offline.png";
						break;
					case AirTransferFrom.Notification:
						sn = "icon_notification.png";
						break;
                    case AirTransferFrom.Email:
                        sn = "icon_mail.png";
                        break;
					case AirTransferFrom.Unknow:
						sn = "icon_device_offline.png";
						break;
					case AirTransferFrom.NonRoot:
						sn = "ic_nonroot.png";
						break;
					case AirTransferFrom.RemoteSupport:
						sn = "ic_airsos.png";
						break;
					}
                    if (dev.DeviceType == AirDeviceType.iOS)
                        sn = "icon_device_online.png";

                    if (dev.DeviceID.Compare("#bind.device#"))
                        sn = "ic_add_device.png";
                    
					v4.Image = ResourcesHelper.GetImage(sn);
				} else {
					switch (dev.TransferFrom) {
						case AirTransferFrom.Friend:
						case AirTransferFrom.Friend2Me:
					        v4.Image = ResourcesHelper.GetImage("icon_person.png");
						    if (dev.AvatarFile.IsValidImageFile())
						    {
						        v4.Image = dev.AvatarFile.ToImage().GetRoundImage();
						    }
						    else
						    {
						        WinHelper.GetAvatarToImageView(v4, dev);
						    }

						    break;
						case AirTransferFrom.Home:
							if (dev.DeviceType == AirDeviceType.iOS) {
								v4.Image = dev.StatusRegularImage;
							} else {
	                            if (dev.DeviceID.Compare("#bind.device#")) {
									v4.Image = NSImage_Extension.LocalImage("ic_add_device");
	                            } else {
									v4.Image = dev.StatusRegularImage;
								}
							}	
							break;	
						default:
							break;
					}
				}
			}

		    var v5 = rowView.GetSubViewForIdentifier("icon_small")?.ToObject<NSImageView>();
		    if (v5 != null)
		    {
		        if (dev.IsValid)
		        {
		            v5.Hidden = false;
		            if (dev.TransferFrom == AirTransferFrom.Nearby)
		            {
		                v5.Image = ResourcesHelper.GetImage(dev.IsPC ? "icon_pc_small.png" : "icon_mobile_small.png");
		            }
		            else if (dev.UIStatus == AirDeviceStatus.Wan && (dev.TransferFrom == AirTransferFrom.Home || !dev.NetOption.UseWiFi))
		            {
		                v5.Image = ResourcesHelper.GetImage("icon_cloud.png");
		            }
		            else
		            {
		                v5.Hidden = true;
		            }
		        }
		        else
		        {
		            v5.Hidden = true;
		        }
		    }

		    {
                // SMS, Notification, Call, File Transfer
		        var v6 = rowView.GetSubViewForIdentifier("TipCountOfSMS")?.ToObject<NSImageView>() ??
		                 rowView.GetSubViewForIdentifier("TipCountOfNotify")?.ToObject<NSImageView>() ??
		                 rowView.GetSubViewForIdentifier("TipCountOfCall")?.ToObject<NSImageView>() ??
		                 rowView.GetSubViewForIdentifier("TipCountOfFileTransfer")?.ToObject<NSImageView>() ??
		                 null;

		        if (v6 != null)
		        {
		            v6.Image = null;

		            // The counter label's identifier is also the name of an int property on
		            // AirDevice, read through reflection; only the first label found in the order
		            // SMS, Notify, Call, FileTransfer is filled.
		            PropertyInfo pi = dev.GetType().GetProperty(v6.Identifier);
		            if (pi != null)
		            {
		                int number =(int) pi.GetValue(dev, null);
		                // A count of zero hides the badge; a positive count draws a badge image
		                // with that number.
		                v6.Hidden = (number == 0);
		                if (number > 0)
		                {
		                    v6.Image = ImageHelper.GetTipCountImage(number);
		                }
		                else
		                {
		                    v6.Image = null;
		                }
		            }
		        }
		    }

		    var v7 = rowView.GetSubViewForIdentifier("TipCountOfNearby")?.ToObject<NSImageView>();
		    if (v7 != null)
		    {
		        v7.Image = null;

		        if (dev.TransferFrom == AirTransferFrom.Nearby)
		        {
		            // A device with no socket counts as zero unread, so its badge stays hidden.
		            int number = dev.Socket == null ? 0 : dev.Socket.TipCountOfNearby;
		            v7.Hidden = (number == 0);
		            if (number > 0)
		            {
		                v7.Image = ImageHelper.GetTipCountImage(number);
		            }
		            else
		            {
		                v7.Image = null;
		            }
		        }
		    }


		    var v8 = rowView.GetSubViewForIdentifier("action_delete");
		    if (v8 != null)
		    {
		        if (v8.IsEqualOrSubclassOf<tbIView>())
		        {
		            var v8_iv = v8.ToObject<tbIView>();
		            // The delete control is reset first, so only valid friend rows end up as
		            // buttons with images.
		            v8_iv.IsButton = false;
		            v8_iv.NormalImage = null;
		            v8_iv.SelectedImage = null;
		            switch (dev.TransferFrom)
		            {
		                case AirTransferFrom.Friend:
		                case AirTransferFrom.Friend2Me:
		                    if (dev.IsValid)
		                    {
		                        v8_iv.IsButton = true;
		                        v8_iv.NormalImage = ResourcesHelper.GetImage("icon_delete.png");
		                        v8_iv.SelectedImage = ResourcesHelper.GetImage("icon_delete-h.png");
		                    }
		                    break;
		                default:
		                    v8_iv.IsButton = false;
		                    break;
		            }
		            if (v8_iv.IsButton)
		            {
		                // Removed before it is added so a reused cell calls the handler only once.
		                v8_iv.Activated -= Activated;
		                v8_iv.Activated += Activated;
		            }
		        }
		        else if (v8.IsEqualOrSubclassOf<NSButton>())
		        {
		            (v8 as NSButton).Image = ResourcesHelper.GetImage("icon_delete.png");
		            (v8 as NSButton).Activated -= Activated;
		            (v8 as NSButton).Activated += Activated;
		        }
		    }

		    var v9 = rowView.GetSubViewForIdentifier("isrunning")?.ToObject<NSImageView>();
		    if (v9 != null)
		    {
		        var mirror = dev.AirMirror;
		        NSImage img = null;	
		        v9.Animates = false;
		        // Running or displaying shows the green dot, connecting shows an animated image,
		        // failed shows the disconnect image; any other state leaves the image empty.
		        if (mirror.IsRunning || mirror.Status == AirMirrorStatusEnum.Display)
		        {
		            img = NSImage_Extension.LocalImage ("ic_green_dot");
		        }
                else if (mirror.Status == AirMirrorStatusEnum.Connect)
                {
					v9.Animates = true;
					img = NSImage_Extension.LocalGifImage("pic_connecting.gif", false);
                }
                else if (mirror.Status == AirMirrorStatusEnum.Fail)
                {
                    img = NSImage_Extension.LocalImage("pic_disconnect.png");
                }

		        v9.Hidden = false;
		        v9.Image = img;
		    }
		}


		/// <summary>
		/// Zorunlu Delege : Tablomuzdaki iceriklerin hucrelerde gosterimi icin.
		/// </summary>
		/// <returns>Hazırlanan NSView nesnesi</returns>
		/// <param name="tableView">Hangi TBLView(NSTableView) nesnesi uzerinde gosterime cikacak.</param>
		/// <param name="tableColumn">Ilgili Kolon</param>
		/// <param name="row">Hangi row icin istendi</param>
		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTableCellView cellv = null; 
			try
			{
				if(tableColumn == null || tableColumn.Identifier == null){
					return null;
				}
				TBTableViewDataSourceForDevices ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				if(ds == null || row >= ds.Count) {
					return null;
				}
				using (var pool = new NSAutoreleasePool()) {
					AirDevice dev = ds.Items[(int)row];
					string identify = tableColumn.Identifier;

					cellv = tableView.MakeView(identify, tableView) as NSTableCellView;
					if(cellv == null) return null;

					// Every subview starts hidden with no tooltip, so each branch shows only what
					// its row needs.
					foreach (var v in cellv.Subviews) {
						v.Hidden = true;
						v.ToolTip = "";
					}
					
					if(dev.IsGroupRow) {
                        var v1 = cellv.GetSubViewForIdentifier("index")?.ToObject<NSTextField>();
						if ( v1!= null) {
							v1.StringValue = dev.Name;
							v1.TextColor = ThemeColor.GroupTextColor;
							// The label is sized to fit its text.
							v1.SizeToFit(); //otomatik textbox genişliğini texte göre ayarlar.
							v1.Hidden = false;
						}

					    if (cellv.GetSubViewForIdentifier("action_refresh") is tbButton v2)
					    {
					        // Only the "#devices_group#" header shows the refresh button.
					        v2.Hidden = !dev.DeviceID.Compare("#devices_group#");
					        v2.Activated -= btnRefresh_Activated;
					        v2.Activated += btnRefresh_Activated;

					        // 컨트롤을 원상복귀 시킨다. 
					        v2.StopAnimation();

					        // Control's animation for refresh. 
                            v2.SetAnimation(ThemeColor.Black, 0.0f, 1, 6, 320, true);
					        v2.Interval = 0.009;
					        
					        if (_isRefreshDevices)
					        {
					            if (!v2.IsAnimation)
					            {
					                v2.Image = null;
					                v2.StartAnimation();
					            }
                            }
					        else
					        {
					            v2.Image = CommonSetting.HomeRefreshIcon;
					        }
					    }
					} else {
						getViewForItem(cellv, dev, row);
					}
				}
			}
			catch(Exception ex)
			{
				Log.Warning(ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
			}
			return cellv;
		}

		#endregion

	    #region Refresh Devices Event

        private void btnRefresh_Activated(object sender, EventArgs e)
	    {
            // Listeners hear about every click, even when a refresh is already running and the
            // click is then ignored.
            RefreshDevice?.Invoke(sender, e);

            // A second click while a refresh runs does not start another one.
            if (_isRefreshDevices) return;

	        AirSocket.Shares.OnCallBack(AirMsgType.StartRefreshDevices);
            _isRefreshDevices = true;
		    var v1 = sender.ToObject<tbButton>();
		    if (!v1.IsAnimation)
		    {
		        v1.Image = null;
		        v1.StartAnimation();
		    }

		    // The completion callback clears the flag and redraws the header row.
		    AirSocket.Shares.RefreshDevicesThread((s1, e1) =>
		    {
		        afterRefreshDevice();
                
            }, true, true);
	    }

        /// <summary>
        /// Runs from the refresh callback; the table is reloaded on the main thread, and only at
        /// the devices group row, column 0.
        /// </summary>
        private void afterRefreshDevice()
	    {
            _isRefreshDevices = false;
            AirSocket.Shares.OnCallBack(AirMsgType.EndRefreshDevices);
            InvokeOnMainThread(() =>
	        {
	            if (!(_tableView?.DataSource is TBTableViewDataSourceForDevices ds)) return;

	            var idx = ds.Items.FindIndex(aa =>
	                aa != null && aa.DeviceID.Compare("#devices_group#")
	                );
	            if (idx != -1)
	            {
	                _tableView.ReloadData(NSIndexSet.FromIndex(idx), NSIndexSet.FromIndex(0));
	            }
	        });
	    }

	    /// <summary>
	    /// Safe to call from any thread: it hops to the main thread, then starts the spinner by
	    /// reloading the group header row. It does nothing if a refresh is already running.
	    /// </summary>
	    public void StartRefresh()
	    {
	        if (!NSThread.IsMain)
	        {
                InvokeOnMainThread(StartRefresh);
	            return;
            }

            Log.Debug("StartRefresh->{0}", DateTime.Now);
            if (_isRefreshDevices) return;
            if (!(_tableView?.DataSource is TBTableViewDataSourceForDevices ds)) return;

            _isRefreshDevices = true;
            var idx = ds.Items.FindIndex(aa =>
                aa != null && aa.DeviceID.Compare("#devices_group#")
                );
            if (idx != -1)
            {
                _tableView.ReloadData(NSIndexSet.FromIndex(idx), NSIndexSet.FromIndex(0));
            }
        }

	    /// <summary>
	    /// Clears the refresh flag on the main thread and reloads the group header so the still
	    /// icon comes back.
	    /// </summary>
	    public void StopRefresh()
	    {
	        if (!NSThread.IsMain)
	        {
                InvokeOnMainThread(StopRefresh);
	            return;
            }

            _isRefreshDevices = false;
            if (!(_tableView?.DataSource is TBTableViewDataSourceForDevices ds)) return;

            var idx = ds.Items.FindIndex(aa =>
                aa != null && aa.DeviceID.Compare("#devices_group#")
                );
            if (idx != -1)
            {
                _tableView.ReloadData(NSIndexSet.FromIndex(idx), NSIndexSet.FromIndex(0));
            }
        }
        #endregion
    }
}
