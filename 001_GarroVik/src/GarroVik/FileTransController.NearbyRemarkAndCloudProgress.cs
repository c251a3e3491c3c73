/*
 * Drives the right-hand nearby/friend panel, friend remarks and the cloud-progress ring on device
 * icons. fillNearbys rebuilds the panel, with showNearby and fillcollectionViewNearby placing the
 * scan view and filling the device grid. remarkFriend checks an edited remark, then saves it on a
 * background thread and posts results back to the main thread. airCloud_CallBack moves cloud
 * events onto the main thread and passes a percentage to refreshDeviceImage, which redraws one
 * device row's icon. amg loads contacts for the user's devices and hands them to the email web
 * script.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Serilog;
using objc_sel = System.IntPtr;
using objc_id = System.IntPtr;
using WebKit;

namespace GarroVik
{
	public partial class FileTransController : NSViewController , ICWindow
	{
		/// <summary>
		/// Does nothing unless the nearby/friend view is the current right view. Otherwise it
		/// clears all five content views, then adds back only those the chosen state needs.
		/// </summary>
		void fillNearbys(NearbyShowEnum showState)
		{
			if (CurrentRightView != viewNearbyAndFriend)
			{
				return;
			}

			btnCloseNearby.Hidden = showState != NearbyShowEnum.Nearby;
			lblNearbyAndFriend.StringValue = ResourcesHelper.GetString("Transfer_Nearby");
			lblNearbyAndFriend.SizeToFit();
			btnRefreshDevices.SetFrameOrigin(new CGPoint(lblNearbyAndFriend.Frame.Right + 10, btnRefreshDevices.Frame.Y));
			btnRefreshDevices.Hidden = true;
			btnShowNearbyRecord.Hidden = false;

			viewNoRecord.RemoveFromSuperview();
			viewNearbyMask.RemoveFromSuperview();
			viewScanNearby.RemoveFromSuperview();
			scrvCollection.RemoveFromSuperview();
			viewFriendNone.RemoveFromSuperview();
			// Any state other than Nearby or Friend leaves the content area empty after the
			// removals above.
			if (showState == NearbyShowEnum.Nearby)
			{
				showNearby();
			}
			else if (showState == NearbyShowEnum.Friend)
			{
				addSubView(viewNearbyAndFriendContent, viewNearbyMask, CGPoint.Empty, viewNearbyAndFriendContent.Frame.Size);
				lblNearbyAndFriend.SetFrameOrigin(new CGPoint(20, lblNearbyAndFriend.Frame.Top));
			}
		}

		void showNearby()
		{
			((TBCollectionView)collectionView).BackgroundImage = NSImage_Extension.LocalImage("nearby_bg");
			btnCloseNearby.SetFrameOrigin(new CGPoint(10, btnCloseNearby.Frame.Top));
			lblNearbyAndFriend.SetFrameOrigin(new CGPoint(42, lblNearbyAndFriend.Frame.Top));

			var rectNearbyContent = viewNearbyAndFriendContent.Frame;

			// The scan view sits at the top and the collection fills the rest. For content 400×300
			// and a scan view 200×80, the collection goes to (0,80) with size 399×220, and the
			// scan view is centered at x = 100.
			CGSize scrvSize = new CGSize(rectNearbyContent.Size.Width - 1, rectNearbyContent.Size.Height - viewScanNearby.Frame.Height);
			addSubView(viewNearbyAndFriendContent, scrvCollection, new CGPoint(0, viewScanNearby.Frame.Height), scrvSize);

			CGPoint location = new CGPoint((rectNearbyContent.Width - viewScanNearby.Frame.Width) / 2, 0).ToInt();
			// CGSize.Empty keeps the scan view's existing size.
			addSubView(viewNearbyAndFriendContent, viewScanNearby, location, CGSize.Empty);

			fillcollectionViewNearby();
		}

		void fillcollectionViewNearby()
		{

			// A fresh controller is built on every call, so the grid always shows the current
			// nearby list rather than adding to the old one.
			_arrayController = new NSArrayController();
			List<AirDevice> nearbys = _socket.NearbyDevices;
			if (nearbys.Count > 0)
			{
				// Sorts the list returned by NearbyDevices in place before copying it into the
				// controller.
				nearbys.Sort(AirSort.Instance.SortForNearby);
				foreach (AirDevice d in nearbys)
				{
					_arrayController.AddObject(d);
				}
			}
			collectionView.Content = _arrayController.ArrangedObjects();
		}

		/// <summary>
		/// Detaches the view first, so calling this again only moves the view. An empty size keeps
		/// the view's current frame size.
		/// </summary>
		void addSubView(NSView parentView, NSView subView, CGPoint location, CGSize size)
		{
			if (subView.Superview != null)
			{
				subView.RemoveFromSuperview();
			}
			parentView.AddSubview(subView);

			subView.SetFrameOrigin(location);

			if (!size.IsEmpty)
			{
				subView.SetFrameSize(size);
			}
		}

		/// <summary>
		/// Returns false when the field holds no friend, when the text is unchanged or when
		/// doRemark is false. In those cases the old name is put back. Returns true when an alert
		/// was shown or a save was queued.
		/// </summary>
		bool remarkFriend(tbTextField view, bool doRemark = true)
		{
			AirFriend aFrd = view?.Object as AirFriend;
			if (view == null || aFrd == null)
			{
				return false;
			}

			view.Editable = false;

			// Ends editing so the field gives up focus before its text is read.
			View.Window.MakeFirstResponder(null);
			_currentEditTextField = null;

			string strRename = view.StringValue;
			string oldName = aFrd.DisplayName;
			if (strRename.Compare(oldName))
			{
				doRemark = false;
			}

			if (!doRemark)
			{
				view.StringValue = oldName;
				return false;
			}

			string strMsg = string.Empty;
			strRename = strRename.ToDBC();
			if (strRename.ContainsInvalidCharacter())
			{
				strMsg = ResourcesHelper.GetString("Main_Signup_Nickname_Invalid");
			}

			// Checked after the character test, so an over-long name shows the length message even
			// if it also has invalid characters.
			if (strRename.Length > 15)
			{
				strMsg = ResourcesHelper.GetString("Main_Nickname_Length");
			}

			if (strMsg.IsNotEmpty())
			{
				view.StringValue = oldName;
				_socket.OnCallBack(AirMsgType.NewAlert, new AirAlert("", ResourcesHelper.GetString("Common_OK"), strMsg) { IsWarn = true });
				TDConnector.Shares.Collect(aFrd, AirModelKey.FileTransfer, AirModelKey.ChangeFriendRemark, FunctionSucceed.Failure, "");
				return true;
			}

			// The save runs on a worker keyed by the device ID. UI changes inside are sent back to
			// the main thread.
			ThreadManager.Shares.Add("fc.ca.remark." + aFrd.DeviceID, new ThreadStart(() =>
			{
				bool _isDone = _socket.ModifyFriendRemark(aFrd.FriendID, strRename);
				TDConnector.Shares.Collect(aFrd, AirModelKey.FileTransfer, AirModelKey.ChangeFriendRemark, _isDone ? FunctionSucceed.Succeed : FunctionSucceed.Failure, "");
				if (_isDone)
				{
					aFrd.Remark = strRename;
					// An empty remark is saved as-is, and the field then shows DisplayName in
					// place of the blank text.
					if (strRename.IsEmpty())
					{
						BeginInvokeOnMainThread(() =>
						{
							view.StringValue = aFrd.DisplayName;
						});
					}
					_socket.OnCallBack(AirMsgType.DeviceNeedsDiaplay, aFrd);
				}
				else
				{
					BeginInvokeOnMainThread(() =>
					{
						view.StringValue = oldName;
						_socket.OnCallBack(AirMsgType.NewAlert, new AirAlert("", LocalizationExtensions.LocalString("Common_OK"), string.Format(LocalizationExtensions.LocalString("Transfer_Friend_Remark_Fail"), aFrd.NickName)) { IsWarn = true });
					});
				}
			}));
			return true;
		}

		/// <summary>
		/// Finds the row for dev in the table's data source, checks that the row identifier matches
		/// its DeviceID, then walks the "device"/"nearby" containers down to the "deviceimage"
		/// view. A progress of 0 draws the plain status image.
		/// </summary>
		void refreshDeviceImage(AirDevice dev, int progressvalue)
		{
			int itemIndex = _dsDevices.Items.FindIndex(a => a != null && a.Equals(dev));

			if (itemIndex == -1)
			{
				return;
			}

			NSTableRowView drv = this.tbvDevices.MakeRowView(itemIndex, false);
			if (drv == null)
			{
				return;
			}

			var _ref = drv.Identifier;
			if (_ref != null && string.Compare(_ref, dev.DeviceID) == 0)
			{
				foreach (NSView sub in drv.Subviews)
				{
					if (!string.IsNullOrEmpty(sub.Identifier))
					{
						var _sw3_on = sub.Identifier;
						if (_sw3_on != null)
						{
							if (_sw3_on == "device" || _sw3_on == "nearby")
							{
								foreach (NSView d in sub.Subviews)
								{
									if (!string.IsNullOrEmpty(d.Identifier))
									{
										var _sw3 = d.Identifier;
										if (_sw3 != null && _sw3 == "deviceimage")
										{
											// Only valid devices whose transfer comes from Home
											// get a new image.
											if (dev.IsValid && dev.TransferFrom == AirTransferFrom.Home)
											{
												NSImage img = null;
												if (dev.DeviceType == AirDeviceType.iOS)
												{
													img = dev.StatusRegularImage;
													if (img != null && progressvalue > 0)
													{
														img = img.ToDrawRoundProgress(progressvalue);
													}
												}
												else
												{
													img = dev.StatusRegularImageForMenubar;
													// Non-iOS devices show the ring only while their
													// status is Lan.
													if (dev.Status == AirDeviceStatus.Lan && img != null && progressvalue > 0)
													{
														img = img.ToDrawRoundProgress(progressvalue);
													}
												}

												(d as NSImageView).Image = img;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Cloud events can arrive on any thread, so they are sent to the main thread before any
		/// view is touched.
		/// </summary>
		void airCloud_CallBack(AirCloudCallbackEventArgs e)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					airCloud_CallBack(e);
				});
				return;
			}

			switch (e.CallbackType)
			{
				case AirCloudType.Begining:
					refreshDeviceImage(e.Sender.Device, 0);
					break;
				case AirCloudType.Progress:
					{
						if (e.Progress != 0)
						{
							// Integer percentage: 3 of 12 items gives 3*100/12 = 25.
							int progressvalue = e.Progress * 100 / e.TotalCount;
							refreshDeviceImage(e.Sender.Device, progressvalue);
						}

					}
					break;
				case AirCloudType.Ended:
					refreshDeviceImage(e.Sender.Device, 0);
					break;
			}
		}

		/// <summary>
		/// Copies UserDevices and sorts the copy by ascending Status.
		/// </summary>
		void amg()
		{
			try
			{
				var devices = _socket.UserDevices.ToList();
				if (devices != null && devices.Count > 0)
				{
					devices.Sort((a, b) =>
					{
						if (a.Status > b.Status)
						{
							return 1;
						}
						else if (a.Status < b.Status)
						{
							return -1;
						}

						return 0;
					});

					foreach (var d in devices)
					{
						var contact = GarrovikContact.Instance(d, _socket);
						// Removing the handler before adding it keeps a reused contact instance
						// from firing the handler twice.
						contact.OnLoadComplete -= onLoadContactCompleted;
						contact.OnLoadComplete += onLoadContactCompleted;

						Console.Write("Name={0},Status={1}", d.Name, d.Status);

						if (d.IsLinked)
						{
							contact.LoadThread(true, null);
						}
					}

					// Returns without calling the script when there is no contact list but
					// _hasContactData is set.
					if (_lstContact == null && _hasContactData)
					{
						return;
					}
					webSendEmailCallWebScript("SendEmail_getContactData", getEmailContacts(_lstContact));
				}
				else
				{
					// With no devices the script still gets called, with an empty contact list.
					webSendEmailCallWebScript("SendEmail_getContactData", getEmailContacts(new List<Contact>()));
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransController.askContactData");
			}
		}
	}
}
