/*
 * Builds the system-notification panel of the transfer window from messages stored in AirMsgDB,
 * handles the page's actions on those items, and reacts to device status events. showSystemNotify
 * runs on the main thread. It rebuilds the shared _lstServerNotifys list, sorts it by date,
 * serializes it to JSON and pushes it to the web page through webNotifyWebScript.
 * triggerNotificationDisturbHandler takes page actions: it deletes an item after a confirmation
 * alert, or answers a friend request by marking the item "3" and later setting the operation code
 * or "4". The device callbacks move to the main thread and update the tab icon or name.
 */
using SeldeVia;
using AppKit;
using Foundation;
using Mono.Data;
using Newtonsoft.Json.Linq;
using Serilog;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

namespace GarroVik
{
	public partial class FileTransController : NSViewController, ICWindow
	{
		#region 显示系统通知
		void showSystemNotify()
		{
			// Re-posts itself to the main thread because it reloads table rows and changes view
			// state. The call made on the worker thread returns at once.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(showSystemNotify);
				return;
			}
			try
			{
				JObject json = new JObject();
				string strJson = "";
				// Only the device-list row whose source is Notification is reloaded, and only if
				// such a row exists.
				int index = _dsDevices.Items.FindIndex((a) => a.TransferFrom == AirTransferFrom.Notification);
				if (index != -1)
				{
					tbvDevices.ReloadRowData(index);
				}
				// The background fetch named "nc.getsnfs" starts only when no live thread has that
				// name, so repeated refreshes do not stack fetches.
				if (ThreadManager.Shares.IsAlive("nc.getsnfs") == false)
				{
					ThreadManager.Shares.Add("nc.getsnfs", getSystemNotifyFromServer);
				}
				// The page list is cleared first. On every path that does not throw, the add call
				// at the end then refills it, with an empty string when there is nothing to show.
				webNotifyWebScript("sysnotification", "SysNotification_clearAll", "");
				if (_socket.Invalid() == false)
				{
					var arrM = AirMsgDB.Instance.GetAllMsg(_socket.User.AccountId);
					if (arrM.Count == 0)
					{
						DisplayStatus = DisplayStatusEnum.SystemNoRecord;
					}
					else
					{
						// The list is reused rather than replaced because the delete handler below
						// searches and removes from the same instance.
						if (_lstServerNotifys != null)
						{
							_lstServerNotifys.Clear();
						}
						else
						{
							_lstServerNotifys = new List<AirServerNotify>();
						}
						foreach (var item in arrM)
						{
							JsonObject contentJson = JsonParser.ParseJson(item.Content) as JsonObject;
							JsonObject body = null;
							AirServerNotify notify = null;
							switch (item.PType)
							{
								case "friends_function_msg":
									body = contentJson["body"] as JsonObject;
									if (body.ContainsKey("uri"))
									{
										string strUri = body["uri"].ToString();
										switch (strUri)
										{
											// Add-request and add-response messages produce
											// identical entries with the same verify title.
											case "/friend/addresp/":
												notify = new AirServerNotify(body);
												notify.ID = item.PID.ToString();
												notify.Date = item.Date.ToString();
												notify.Title = ResourcesHelper.GetString("Notify_Friend_Verify_Title");
												_lstServerNotifys.Add(notify);
												break;
											case "/friend/addreq/":
												notify = new AirServerNotify(body);
												notify.ID = item.PID.ToString();
												notify.Date = item.Date.ToString();
												notify.Title = ResourcesHelper.GetString("Notify_Friend_Verify_Title");
												_lstServerNotifys.Add(notify);
												break;
											// An add-result message creates no entry. It sets the
											// state of entries already collected whose Url matches
											// its fid, so it only affects messages that come
											// before it in arrM.
											case "/friend/addret/":
												string strFid = body["fid"].ToString();
												string status = body["status"].ToString();
												foreach (var notifyItem in _lstServerNotifys.Where((a) => { return LocalizationExtensions.Compare(a.Url, strFid); }))
												{
													notifyItem.State = status;
												}
												break;
										}
									}
									break;
								case "alert":
									body = contentJson["body"] as JsonObject;
									if (body.ContainsKey("datas"))
									{
										var alertEntries = body["datas"] as JsonArray;
										// Only the first data entry that AnalyseAlertNotify
										// accepts becomes an item; the break below leaves the
										// loop. Each rejected entry before it deletes the whole
										// stored message by its PID.
										foreach (var aitem in alertEntries)
										{
											JsonObject jItem = aitem as JsonObject;
											var alertNotify = _socket.AnalyseAlertNotify(jItem, item.PType);
											if (alertNotify != null)
											{

												notify = new AirServerNotify();
												notify.ID = item.PID.ToString();
												notify.Title = alertNotify.Title;
												notify.Body = alertNotify.Content;
												notify.Date = item.Date.ToString();
												notify.Url = alertNotify.ExtraLinkUrl;
												// Type "2" marks an item with a link. It is turned
												// into "0" further down when the Url is empty.
												notify.Type = "2";
												notify.Operate = "alert";
												notify.Icon = AirHelper.GarroVikIconFile;
												_lstServerNotifys.Add(notify);
												break;
											}
											else
											{
												AirMsgDB.Instance.DeleteMsg(item.PID.ToString());
											}
										}
									}
									break;
								case "ann":
									body = contentJson["body"] as JsonObject;
									if (body.ContainsKey("data"))
									{
										var aitem = LocalizationExtensions.GetObject(body, "data");
										// An announcement carries a single "data" object instead
										// of an array. If it is rejected, the stored message is
										// deleted.
										var alertNotify = _socket.AnalyseAlertNotify(aitem, item.PType);
										if (alertNotify != null)
										{
											notify = new AirServerNotify();
											notify.ID = item.PID.ToString();
											notify.Title = alertNotify.Title;
											notify.Body = alertNotify.Content;
											notify.Date = item.Date.ToString();
											notify.Url = alertNotify.ExtraLinkUrl;
											notify.Type = "2";
											notify.Operate = "ann";
											notify.Icon = AirHelper.GarroVikIconFile;
											_lstServerNotifys.Add(notify);
										}
										else
										{
											AirMsgDB.Instance.DeleteMsg(item.PID.ToString());
										}
									}
									break;
							}
						}
						// The list can still be empty when arrM is not, for example when every
						// message is an add-result or a rejected alert.
						if (_lstServerNotifys.Count == 0)
						{
							DisplayStatus = DisplayStatusEnum.SystemNoRecord;
						}
						else
						{
							CurrentRightView = viewSysNotify;
							JArray jlist = new JArray();
							// Sorts oldest first using DateTime.Parse. A date string that does not
							// parse throws, and the catch below only logs it, so the page stays
							// cleared.
							_lstServerNotifys.Sort((x, y) => DateTime.Parse(x.Date).CompareTo(DateTime.Parse(y.Date)));
							foreach (var aitem in _lstServerNotifys)
							{
								if (aitem != null)
								{
									if (aitem.Icon.IsEmpty() == false)
									{
										// A missing icon file shows the placeholder for now. A
										// download to the original path starts unless another
										// entry with the same IconUrl is already marked busy, so
										// each URL is fetched at most once per rebuild.
										if (File.Exists(aitem.Icon) == false)
										{
											var path = aitem.Icon;
											aitem.Icon = ResourcesHelper.GetImageFile("icon_person_40.tiff");
											if (aitem.IconUrl.IsEmpty() == false && _lstServerNotifys.Find((a) => { return LocalizationExtensions.Compare(a.IconUrl, aitem.IconUrl) && a.IsBusy; }) == null)
											{
												aitem.IsBusy = true;
												downloadPersionImage(aitem.IconUrl, path);
											}
										}
										else if (NSImage_Extension.IsValidImageFile(aitem.Icon) == false)
										{
											aitem.Icon = ResourcesHelper.GetImageFile("icon_person_40.tiff");
										}
									}
									else
									{
										aitem.Icon = ResourcesHelper.GetImageFile("icon_person_40.tiff");
									}
									json = new JObject();
									// Example: an alert with Type "2" and an empty Url is sent as
									// type "0" with no "url" key.
									if (aitem.Type == "2" && aitem.Url.IsEmpty())
									{
										aitem.Type = "0";
									}
									json.Add("id", aitem.ID);
									json.Add("icon", aitem.Icon);
									json.Add("title", aitem.Title);
									json.Add("body", aitem.Body);
									json.Add("type", aitem.Type);
									json.Add("date", aitem.Date);
									json.Add("state", aitem.State);
									json.Add("email", aitem.Email);
									if (aitem.Url.IsEmpty() == false)
									{
										json.Add("url", aitem.Url);
									}
									jlist.Add(json);
								}
							}
							// Payload sent to the page is {"list":[...]}, holding one object per
							// notification.
							json = new JObject { { "list", jlist } };
							strJson = json.ToString();
						}
					}
				}
				else
				{
					// Without a valid socket there is no account id to query, so the panel shows
					// the no-record state.
					DisplayStatus = DisplayStatusEnum.SystemNoRecord;
				}
				webNotifyWebScript("sysnotification", "SysNotification_addNotificationItems", strJson);
				return;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "showSystemNotify");
			}
		}

		/// <summary>
		/// Downloads synchronously on a thread started under a fixed name through ThreadManager. It
		/// does not refresh the list when the download finishes.
		/// </summary>
		void downloadPersionImage(string url, string filePath)
		{
			ThreadStart start = () =>
			{
				WebHelper.Share.DownloadFileForSync(url, filePath);
			};
			ThreadManager.Shares.Start("NotifyRecord.downloadPersionImage", start);
		}
		#endregion

		#region 系统消息事件
		void triggerNotificationDisturbHandler(JToken args)
		{
			try
			{
				JObject obj = args as JObject;
				if (obj == null) { return; }
				AirDevice currDev = CurrentDevice;
				// The "action" field selects the handler. Unknown actions fall through the switch
				// and do nothing.
				var method = obj["action"].ToObject<string>();
				string strId = "";
				switch (method)
				{
					case "notificationAction":
						string strOp = (obj["operation"].ToObject<string>());
						strId = obj["id"].ToObject<string>();
						// Only operation "1" (delete) is handled here; any other operation value
						// is ignored.
						if (LocalizationExtensions.Compare(strOp, "1"))
						{
							TDConnector.Shares.Collect(device: null, sourceModel: AirModelKey.SysNotification
													   , model: AirModelKey.RemoveSysNotification, value: "");
							//删除确认
							var alert = new AirAlert("",
													 ResourcesHelper.GetString("Common_OK")
													 , ResourcesHelper.GetString("Common_Cancel"),
													 ResourcesHelper.GetString("Notification_Delete_Confirm")) { IsWarn = true };
							// Runs only on the default button. The page and the list change only
							// when the database delete succeeds, and an emptied list switches the
							// panel to the no-record state.
							alert.Action = (code) =>
							{
								if (code == AirAlert.DefaultButton)
								{
									if (AirMsgDB.Instance.DeleteMsg(strId))
									{
										JObject jobj = new JObject { { "id", strId }, { "operation", "1" } };
										webNotifyWebScript("sysnotification", "SysNotification_notificationOperate", jobj.ToString());
										if (_lstServerNotifys.Remove(_lstServerNotifys.Find((a) => { return LocalizationExtensions.Compare(a.ID, strId); })))
										{
											if (_lstServerNotifys.Count == 0)
											{
												DisplayStatus = DisplayStatusEnum.SystemNoRecord;
											}
										}
									}
								}
							};
							// The confirmation is shown by handing it to the socket's NewAlert
							// callback rather than being run here.
							_socket.OnCallBack(AirMsgType.NewAlert, alert);
						}
						break;
					//好友
					case "friendAction":
						var strEmail = (obj["email"].ToObject<string>());
						strOp = (obj["operation"].ToObject<string>());
						// The "email" value is split on '^', and only the first segment is passed
						// as the identifier in the response.
						string[] phone = strEmail.Split('^');
						strId = obj["id"].ToObject<string>();
						AirModelKey key = AirModelKey.None;
						// "1" counts as pass and "2" as deny for statistics. Any other value is
						// still sent to the server but not counted.
						if (LocalizationExtensions.Compare(strOp, "1"))
						{
							key = AirModelKey.PassFriendVerifyInSysNotification;
						}
						if (LocalizationExtensions.Compare(strOp, "2"))
						{
							key = AirModelKey.DenyFriendVerifyInSysNotification;
						}
						if (key != AirModelKey.None)
						{
							TDConnector.Shares.Collect(device: null, sourceModel: AirModelKey.SysNotification
													   , model: key, value: "");
						}
						// State "3" is shown right away as pending, before the server replies.
						setNotificationState(strId, "3");
						_socket.ResponseOfAddFriendThread(phone[0], strOp.ToInt32(), (s, e) =>
						{
							afterUpdateSystemNotifyStatus(strId, strOp, e.Result);
							// The extra popup is raised only when no device is selected or the
							// selected one's DeviceID is not "fc.notify".
							if (currDev == null || LocalizationExtensions.Compare(currDev.DeviceID, "fc.notify") == false)
							{
								afterResponseOfAddFriendThread(strId, e);
							}
							TDConnector.Shares.Collect(device: null, sourceModel: AirModelKey.NoActionEvent
													   , model: AirModelKey.ResponseAddFriendResult, value: e.Result ? "1" : "0");
						});
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TriggerNotificationDisturbHandler");
			}
		}

		/// <summary>
		/// Finds the stored message by PID, builds the friend from its "body", and raises
		/// SocketNotifyClose on success or SocketNotify on failure. It returns quietly if the
		/// socket, the message or the content is missing.
		/// </summary>
		void afterResponseOfAddFriendThread(string id, BooleanEventArgs e)
		{
			try
			{
				if (_socket.Invalid())
				{
					return;
				}
				var msg = AirMsgDB.Instance.GetAllMsg(_socket.User.AccountId).Find(a => LocalizationExtensions.Compare(a.PID.ToString(), id));
				if (msg == null)
				{
					return;
				}
				var contentJson = JsonParser.ParseString(msg.Content);
				if (contentJson == null)
				{
					return;
				}
				var friend = new AirFriend(contentJson.GetObject("body"));
				if (friend == null)
				{
					return;
				}
				AirNotify notify = e.Result ? _socket.CreateFriendResultOfSuccess(friend) : _socket.CreateFriendResultOfFail(friend);
				if (e.Result)
				{
					_socket.OnCallBack(AirMsgType.SocketNotifyClose, notify);
				}
				else
				{
					_socket.OnCallBack(AirMsgType.SocketNotify, notify);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "afterResponseOfAddFriendThread");
			}
		}

		/// <summary>
		/// The reply may arrive off the main thread, so it re-posts itself. On success the state
		/// becomes the operation code ("1" or "2"); on failure it becomes "4".
		/// </summary>
		void afterUpdateSystemNotifyStatus(string id, string operate, bool result)
		{
			if (NSThread.IsMain == false)
			{
				BeginInvokeOnMainThread(() =>
				{
					afterUpdateSystemNotifyStatus(id, operate, result);
				});
				return;
			}
			if (result)
			{
				setNotificationState(id, operate);
			}
			else
			{
				setNotificationState(id, "4");
			}
		}

		void setNotificationState(string id, string status)
		{
			// The page receives {"id","state"}; the codes used in this class are "1", "2", "3" and
			// "4".
			JObject obj = new JObject { { "id", id }, { "state", status } };
			webNotifyWebScript("sysnotification", "SysNotification_setNotificationState", obj.ToString());
		}

		void myDevicesStatusChangesCallBack(object sender, AirDeviceStatusArgs e)
		{
			if (NSThread.IsMain == false)
			{
				BeginInvokeOnMainThread(
					() =>
					{
						myDevicesStatusChangesCallBack(sender, e);
					});
				return;
			}

			// Tab icon updates touch the UI, hence the main-thread hop above.
			changeTabIcon(e.Device);
		}

		void deviceChanged(AirEventArgs e)
		{
			try
			{
				AirDevice currDev = CurrentDevice;
				if (e.Msg != null)
				{
					if (currDev != null)
					{
						// e.Msg is treated as a list of devices and matched to the current device
						// by DeviceID.
						var dev = (e.Msg as List<AirDevice>).Find((aa) => { return aa != null && LocalizationExtensions.Compare(aa.DeviceID, currDev.DeviceID); });
						if (dev != null)
						{
							// The tab label is replaced only when EditState is 0; otherwise the
							// label is left as it is.
							if (currDev.EditState == 0)
							{
								setlblTabDeviceName(dev);
							}
						}
					}
				}
			}
			catch (Exception exp)
			{
				Log.Warning(exp, "deviceChanged");
			}
		}
		#endregion
	}
}
