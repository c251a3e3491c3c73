/*
 * Builds AppKit popup menus and fills tbDrawItemsImage guidance panels, all as static helpers on
 * top of WinHelper. The three CreatePopupMenu overloads parse a '|'-separated label list into menu
 * items and differ only in how a click is wired. GetSelectDevicePopupMenu builds one custom item
 * view per device. GetAvatarToImageView fetches an avatar URL and file on a named background
 * thread, then returns to the main thread to set the image. ShowServicesErrorTip turns a server
 * error JSON into an alert whose buttons open URLs. The Set...Guid methods share one pattern:
 * Reset the panel, add DrawControl items in sequence, set NeedsDisplay and call RebindCursor.
 */
using System;
using System.Threading;
using AppKit;
using CoreGraphics;
using Newtonsoft.Json.Linq;
using Foundation;
using ObjCRuntime;
using System.IO;
using System.Data;
using System.Collections.Generic;

namespace GarroVik
{
	public class WinHelperEx : WinHelper
	{
		/// <summary>
		/// Splits items and identifiers on '|' and reads both by the same position i, so
		/// identifiers needs at least as many parts as items, separators included; a "-" entry
		/// becomes a separator and its identifier slot goes unused. Each real item gets the
		/// EventHandler plus a running index that counts only non-separator items. Example: items
		/// "Copy|-|Paste" gives Copy index 0, then a separator, then Paste index 1.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, EventHandler action, int defaultstate, string identifiers)
		{
			NSMenu menu = new NSMenu(name);

			// An empty items string still yields one empty label, because Split always returns at
			// least one element.
			string[] itemString = items.Split('|');
			string[] imageString = identifiers.Split('|');
			int index = 0;
			// With auto-enabling off, AppKit keeps each item's Enabled flag as set instead of
			// validating it against the responder chain.
			menu.AutoEnablesItems = false;
			menu.Font = ThemeFont.SystemFontOfSize(12);
			for (int i = 0; i < itemString.Length;i++)
			{
				string menuitem = itemString[i];
				if(menuitem.CompareTo("-")==0)
				{
					menu.AddItem(NSMenuItem.SeparatorItem);
				}
				else 
				{
					tbNSMenuItem item=new tbNSMenuItem(menuitem, action,index, imageString[i]);
					menu.AddItem(item);
					// defaultstate is compared with the raw position i, not with index, so
					// separators count: in "Copy|-|Paste" a defaultstate of 2 checks Paste. ItemAt
					// uses the same position, and the two agree because every part, separator or
					// not, adds exactly one menu item.
					if(i==defaultstate)
					{
						menu.ItemAt((nint)i).State = NSCellStateValue.On;
					}

					index++;
				}

			}

			return menu;
		}

		/// <summary>
		/// Parses exactly like the EventHandler overload, but clicks go through an Objective-C
		/// selector. The item is built with a null handler and Action is set afterwards, so
		/// dispatch follows AppKit's target-action rules.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, Selector action, int defaultstate, string identifiers)
		{
			NSMenu menu = new NSMenu(name);

			string[] itemString = items.Split('|');
			string[] imageString = identifiers.Split('|');
			int index = 0;
			menu.AutoEnablesItems = false;
			menu.Font = ThemeFont.SystemFontOfSize(12);
			for (int i = 0; i < itemString.Length;i++)
			{
				string menuitem = itemString[i];
				if(menuitem.CompareTo("-")==0)
				{
					menu.AddItem(NSMenuItem.SeparatorItem);
				}
				else 
				{
					tbNSMenuItem item=new tbNSMenuItem(menuitem, null, index, imageString[i]) { Action = action };
					menu.AddItem(item);
					if(i==defaultstate)
					{
						menu.ItemAt((nint)i).State = NSCellStateValue.On;
					}

					index++;
				}
					
			}

			return menu;
		}

		/// <summary>
		/// Takes the selector name as a string and builds one Selector that all items share. The
		/// name must match the exported Objective-C method, including a trailing colon when that
		/// method takes a sender.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, string eventname, int defaultstate, string identifiers)
		{
			NSMenu menu = new NSMenu(name);
			Selector action = new Selector(eventname);
			string[] itemString = items.Split('|');
			string[] imageString = identifiers.Split('|');
			int index = 0;
			menu.AutoEnablesItems = false;
			menu.Font = ThemeFont.SystemFontOfSize(12);
			for (int i = 0; i < itemString.Length; i++)
			{
				string menuitem = itemString[i];
				if (menuitem.CompareTo("-") == 0)
				{
					menu.AddItem(NSMenuItem.SeparatorItem);
				}
				else
				{
					tbNSMenuItem item = new tbNSMenuItem(menuitem, null, index, imageString[i]) { Action = action };
					menu.AddItem(item);
					if (i == defaultstate)
					{
						menu.ItemAt((nint)i).State = NSCellStateValue.On;
					}
					index++;
				}

			}

			return menu;
		}

		/// <summary>
		/// Loads a device avatar without blocking the caller. The work runs on a thread named
		/// "avatar." plus the device ID. Nothing happens for a null device or an empty DeviceID.
		/// Exceptions are logged as warnings rather than thrown, including ones raised while
		/// queuing the thread.
		/// </summary>
		public static void GetAvatarToImageView(NSView imageView, AirDevice dev, EventHandler callBack = null)
		{
			try
			{
				if (dev != null && dev.DeviceID.IsNotEmpty())
				{
					string threadName = "avatar." + dev.DeviceID;
					// A second call for the same device is ignored while that thread is still
					// alive, so its imageView is not updated by that call.
					if (!ThreadManager.Shares.IsAlive(threadName))
					{
						ThreadStart ts = new ThreadStart(delegate 
						{                        
							try
							{
								// Only MyPc devices without an AvatarUrl ask the server. Other
								// devices go straight to the download step with whatever URL they
								// already hold.
								if(dev.TransferFrom == AirTransferFrom.MyPc && dev.AvatarUrl.IsEmpty()) 
								{
									string accountID = dev.AccountId;
									if (accountID.IsNotEmpty())
									{
										// The request is a compact JSON object holding account_id,
										// encrypted with the value of AirCommon.Get_New_Key and
										// placed into the UrlGetAvatar format string. The reply is
										// decrypted with the value Get_New_Key returns at that
										// later point.
										var key = AirCommon.Get_New_Key;
										var p = new Newtonsoft.Json.Linq.JObject();
										p.Add("account_id", accountID);
										string str = AirHelper.GetEncryptString(p.ToString(Newtonsoft.Json.Formatting.None), key);
										ExecuteResult rt = WebHelper.Share.GetString(string.Format(AirSetting.UrlGetAvatar, str));
										if(rt.NoError) 
										{
											JsonObject jResult = JsonParser.ParseString(rt.ToString().GetDecryptString(AirCommon.Get_New_Key));
											// A reply counts as success only when it parses and
											// its code field equals 1. The data.avatars array must
											// then be non-empty, and only its first entry is used,
											// copying its URL and time onto the device. Any other
											// shape leaves AvatarUrl empty, so the download step
											// below is skipped.
											if (jResult != null && jResult.GetInt("code") == 1)
											{
												JsonObject jBody = jResult.GetObject("data");
												if (jBody != null && jBody.ContainsKey("avatars"))
												{
													JsonArray jAvatars = jBody["avatars"] as JsonArray;
													if (jAvatars != null && jAvatars.Count > 0)
													{
													    JsonObject jAvatar = jAvatars[0] as JsonObject;                                                
													    dev.AvatarUrl = jAvatar.GetString("avatar_url",false);
													    dev.AvatarTime = jAvatar.GetLong("avatar_time");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
								// Downloads only when a URL is known and the target file is both
								// absent and not a valid image. The current Unix milliseconds are
								// appended as a query string so each request URL is distinct. The
								// callback fires right after the synchronous download on this
								// background thread, with the device as sender, so UI work in a
								// handler has to be marshalled by the handler itself.
								if (dev.AvatarUrl.IsNotEmpty() && !File.Exists(dev.AvatarFile) && !dev.AvatarFile.IsValidImageFile())
								{
									string timestamp = DateTimeHelper.CurrentUnixMilliseconds.ToString();
									string url = dev.AvatarUrl + "?" + timestamp;
									WebHelper.Share.DownloadFileForSync(url, dev.AvatarFile);
									if (callBack != null) callBack(dev, EventArgs.Empty);
								}
								// The image update is queued with BeginInvokeOnMainThread because
								// AppKit views must be changed on the main thread. The image is
								// set only if the avatar file is a valid image, so without one the
								// view keeps its old image. It is drawn through GetRoundImage at
								// size 40 with ThemeColor.LightGray and the device's DisConnected
								// flag.
								if (imageView != null)
								{
									imageView.BeginInvokeOnMainThread(new Action(() =>
									{
										if (dev.AvatarFile.IsValidImageFile())
										{
											// ActionView and its subclasses take the image through
											// ActionView.Image; any other view is cast to
											// NSImageView. A view of neither type makes the cast
											// throw, and that exception is logged by the catch
											// below.
											if (imageView.IsEqualOrSubclassOf<ActionView>())
											{
												((ActionView)imageView).Image = ImageHelper.GetRoundImage(dev.AvatarFile.ToImage(false),40,ThemeColor.LightGray,dev.DisConnected);
											}
											else
											{
												((NSImageView)imageView).Image = ImageHelper.GetRoundImage(dev.AvatarFile.ToImage(false), 40, ThemeColor.LightGray, dev.DisConnected);
											}
                                        }
                                    }));
                                }
                            }
							catch (ThreadAbortException)
							{
							}
							catch (Exception ex)
                            {
								Log.Warning(ex, "GetAvatarToImageView");
							}
                        });
						// The delegate is handed to ThreadManager under the same per-device name
						// that the IsAlive check above looks up.
						ThreadManager.Shares.Add(threadName, true, ts);
                    }
                }
            }
			catch (Exception ex)
			{
				Log.Warning(ex, "GetAvatarToImageView");
			}
        }

        /// <summary>
        /// Builds a menu with one custom-view item per user device of type Android or iOS; other
        /// device types are skipped and do not advance the index. Every view gets the same shared
        /// menuItemViews list, which grows as items are added, so each view can reach all its
        /// siblings once the loop ends. Any exception is logged and the menu built so far is
        /// returned.
        /// </summary>
        public static NSMenu GetSelectDevicePopupMenu(AirSocket socket,AirDevice currDevice, SelectDevicePopupMenuTypeEnum popupType, NSButton popupButton, EventHandler callBack)
        {
            NSMenu menu = new NSMenu();
			int index = 0;
			try
			{
				List<tbDeviceMenuItemView> menuItemViews = new List<tbDeviceMenuItemView>();
				socket.UserDevices.ForEach((aitem) =>
				{
					if (aitem.DeviceType == AirDeviceType.Android || aitem.DeviceType == AirDeviceType.iOS)
					{
                        NSMenuItem menuItem = new NSMenuItem();
						var menuItemView = new tbDeviceMenuItemView(aitem,aitem.StatusSmallIcon,menuItem);
						menuItemView.MenuItemViews = menuItemViews;
						menuItemView.PopupMenuType = popupType;
                        // The tip count depends on the popup type. Types other than Call, Notify
                        // and SMS leave the view's TipCount at its default.
                        switch (popupType)
						{
							case SelectDevicePopupMenuTypeEnum.Call:
								menuItemView.TipCount =aitem.TipCountOfCall;
								break;
							case SelectDevicePopupMenuTypeEnum.Notify:
								menuItemView.TipCount =aitem.TipCountOfNotify;
								break;
							case SelectDevicePopupMenuTypeEnum.SMS:
								menuItemView.TipCount =aitem.TipCountOfSMS;
								break;
						}
						// When a view raises StateChanged, its Device is passed to callBack as the
						// sender, so the caller learns which device was picked.
						menuItemView.StateChanged += (s1, e1) =>
						{
							var menuItemView1 = s1 as tbDeviceMenuItemView;
							if (callBack != null)
							{
                                callBack(menuItemView1.Device, EventArgs.Empty);
                            }
						};

						menuItemViews.Add(menuItemView);

						// Each view is one unit narrower than the popup button's superview and
						// uses the configured item height. popupButton and its Superview must be
						// non-null; otherwise the exception is caught and the menu stops at that
						// device.
						menuItemView.SetFrameSize(new CoreGraphics.CGSize(popupButton.Superview.Frame.Width - 1, CommonSetting.CustomizedMenuItemHeight));
						menuItem.View = menuItemView;
						// Tag is the position among Android and iOS items only. The item whose
						// device Equals currDevice is shown checked.
						menuItem.Tag = index;
						if (aitem.Equals(currDevice))
							menuItem.State = NSCellStateValue.On;
                        menu.AddItem(menuItem);
						index++;
					}
				});
    			
			}
			catch (Exception ex)
            {
				Log.Warning(ex, "GetSelectDevicePopupMenu");
			}
            // The menu is returned even when empty, for example when no Android or iOS device is
            // listed.
            return menu;
        }

        /// <summary>
        /// Parses the JSON text and hands it to the JsonObject overload. The result is typed as
        /// object but holds that overload's AirAlert or null.
        /// </summary>
        public static object ShowServicesErrorTip(string errorJson,bool showTip = true)
		{
			return ShowServicesErrorTip(JsonParser.ParseString(errorJson),showTip);
		}

        /// <summary>
        /// Builds an alert from the custom_info object of a server error reply. Without
        /// custom_info, nothing is shown and null is returned. When showTip is false the alert is
        /// still built and returned, so the caller can show it later.
        /// </summary>
        public static AirAlert ShowServicesErrorTip(JsonObject dict, bool showTip = true)
        {
			AirAlert alert = null;
			JsonObject json = dict.GetObject("custom_info");
			if (json != null)
			{
				string title = json.GetString("title", false);
				string body = json.GetString("body", false);
				JsonArray buttons = json.GetArray("buttons");
				string defaultbutton = "";
				string alertnatebutton = "";
				string otherbutton = "";
				// Button titles fill the default, alternate and other slots in order. Each entry
				// goes into the first slot that is still empty, so an entry with an empty title
				// leaves that slot open for the next one, and entries after the third filled slot
				// are ignored. Example: titles "OK", "", "Help" give default "OK" and alternate
				// "Help".
				foreach (var btnItem in buttons)
				{
					JsonObject jButton = btnItem.ToObject<JsonObject>();
					if (defaultbutton.IsEmpty())
					{
						defaultbutton = jButton.GetString("title", false);
					}
					else if (alertnatebutton.IsEmpty())
					{
						alertnatebutton = jButton.GetString("title", false);
					}
					else if (otherbutton.IsEmpty())
					{
						otherbutton = jButton.GetString("title", false);
					}
				}
				alert = new AirAlert(title, defaultbutton, alertnatebutton, otherbutton, body);
				// On click, the handler rescans the buttons for the first one that has an event
				// object and whose title matches the slot of the pressed button code. A matching
				// "close" event stops without opening anything; any other event name opens its
				// url. Buttons without an event are skipped, so a later entry with the same title
				// can still match.
				alert.Action = (buttoncode) =>
				{

					foreach (var btnItem in buttons)
					{
						JsonObject jButton = btnItem.ToObject<JsonObject>();
						string tmpTitle = jButton.GetString("title", false);
						JsonObject jEvent = jButton.GetObject("event");
						if (jEvent != null)
						{
							string url = jEvent.GetString("url", false);
							string eventName = jEvent.GetString("name", false);
							if (((buttoncode == AirAlert.DefaultButton && tmpTitle.Compare(defaultbutton))
								|| (buttoncode == AirAlert.AlternateButton && tmpTitle.Compare(alertnatebutton))
								|| (buttoncode == AirAlert.OtherButton && tmpTitle.Compare(otherbutton))))
							{
								if (eventName.Compare("close"))
								{
									break;
								}
								else
								{
									AirHelper.OpenUrl(url, true, true);
									return;
								}
							}
						}
					}
				};
				// The alert is shown through AirSocket.Shares only when showTip is true.
				if (showTip)
				{
					AirSocket.Shares.ShowAlert(alert);
				}
			}
			return alert;
        }

		/// <summary>
		/// Switches both panels to the device-removed state, each with its own image and the same
		/// localized tip. The right panel's text uses the regular system font and a top margin of
		/// 10. A null panel is skipped.
		/// </summary>
		public static void SetDeviceRemovedGuid(tbDrawItemsImage leftCtrl,tbDrawItemsImage rightCtrl)
        {
            if (leftCtrl != null)
            {
                // Reset comes first so the new items replace the panel's earlier ones instead of
                // being appended. NeedsDisplay then asks AppKit to redraw, and RebindCursor runs
                // after the item list has changed.
                leftCtrl.Reset();
                leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no_device_icon.png") });
                leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Cast_DeviceHasRemove_Tip".LocalString() });
                leftCtrl.NeedsDisplay = true;
                leftCtrl.RebindCursor();
            }
            if (rightCtrl != null)
            {
                rightCtrl.Reset();
                rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("update-guid-logo.png") });
                rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Cast_DeviceHasRemove_Tip".LocalString(), TextFont = ThemeFont.SystemFontRegular, TopMargin = 10 });
                rightCtrl.NeedsDisplay = true;
                rightCtrl.RebindCursor();
            }
        }

		/// <summary>
		/// Shows the update-needed state. The right panel's text is the
		/// Main_Update_Text_Latest_Version string formatted with deviceName, and the panel's
		/// MarginTop is 150. The optional left panel is built only from what is given: an icon if
		/// leftIconName is non-empty, text if leftText is non-empty, and a Retry button keyed
		/// "retry_devices" when leftRetry is true.
		/// </summary>
		public static void SetUpdateDeviceGuid2(tbDrawItemsImage rightCtrl, tbDrawItemsImage leftCtrl = null, string leftIconName = "", string leftText = "", bool leftRetry = true, string deviceName = "")
        {
            if (leftCtrl != null)
            {
                leftCtrl.Reset();
                if (leftIconName.IsNotEmpty())
                {
                    leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage(leftIconName) });
                }
                if (leftText.IsNotEmpty())
                {
                    leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = leftText });
                }
                if (leftRetry)
                {
                    leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = ResourcesHelper.GetString("Common_Retry"), ButtonKey = "retry_devices", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"), TopMargin = 30, LeftMargin = 0 });
                }
                leftCtrl.NeedsDisplay = true;
                leftCtrl.RebindCursor();
            }
            if (rightCtrl != null)
            {
                rightCtrl.Reset();
                rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("pic_upgrade.png") });
                rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = string.Format(ResourcesHelper.GetString("Main_Update_Text_Latest_Version"), deviceName), TextFont = ThemeFont.SystemFontOfSize(14), TopMargin = 30 });
                rightCtrl.MarginTop = 150;
                rightCtrl.NeedsDisplay = true;
                rightCtrl.RebindCursor();
            }
        }
		/// <summary>
		/// The right panel gets the update logo, a text line and a "how to update" button keyed
		/// "howto" with its icon aligned right. On the left, leftIconName and leftText only switch
		/// items on: the icon is always no_device_icon.png and the text always FunctionLimit_Title,
		/// whatever strings are passed. The left Retry is keyed "retry_update", unlike the
		/// "retry_devices" key in SetUpdateDeviceGuid2.
		/// </summary>
		public static void SetUpdateDeviceGuid(tbDrawItemsImage rightCtrl, tbDrawItemsImage leftCtrl = null, string leftIconName = "", string leftText = "", bool leftRetry = true)
		{
			if (rightCtrl != null)
			{
				rightCtrl.Reset ();
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("update-guid-logo.png") });               
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = ResourcesHelper.GetString ("Common_Device_Update"), TextFont=ThemeFont.SystemFontRegular});               
				rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = ResourcesHelper.GetString("Common_HowtoUpdate_Text"), TextColor = ThemeColor.BlueColor, TextFont = ThemeFont.SystemFontRegular, ButtonImage = ResourcesHelper.GetImage("update-icon.png"), ButtonImageAlignment = NSImageAlignment.Right, ButtonKey = "howto" });
                rightCtrl.NeedsDisplay = true;
                rightCtrl.RebindCursor();
            }
            if (leftCtrl != null)
			{
				leftCtrl.Reset();
				if (leftIconName.IsNotEmpty())
				{
					leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = "no_device_icon.png".LocalImage() });               
                }
				if (leftText.IsNotEmpty())
				{
					leftCtrl.DrawItems.Add(new DrawControl() {DrawType = DrawControlTypeEnum.Text, Content = "FunctionLimit_Title".LocalString()});
				}
				if(leftRetry) 
				{
					leftCtrl.DrawItems.Add(new DrawControl() {DrawType = DrawControlTypeEnum.Button, Content = ResourcesHelper.GetString("Common_Retry"), ButtonKey = "retry_update",TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular,ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"),TopMargin=30,LeftMargin=0});
				}
				leftCtrl.NeedsDisplay = true;
				leftCtrl.RebindCursor();
			}
		}

		/// <summary>
		/// Replaces the panel's items with a single progress item (Radius 8, Radian 120, LineWidth
		/// 2) and starts its animation. leftCtrl must be non-null, and RebindCursor is not called
		/// here.
		/// </summary>
		public static void SetLoaddingGuid(tbDrawItemsImage leftCtrl)
		{
			leftCtrl.Reset();
			leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Progress,  Radius = 8,Radian=120,TextColor=ThemeColor.DarkGray,LineWidth=2 });
			leftCtrl.NeedsDisplay = true;
			leftCtrl.StartAnimation ();
		}
		/// <summary>
		/// Shows the network-failure state. The left panel gets a fixed no-network image, a
		/// left-aligned prompt whose Margin rectangle carries promptWidth as its width (210 by
		/// default), and a Retry keyed "reload". The right panel's image and text come from the
		/// caller as a resource image name and a string key.
		/// </summary>
		public static void SetLoadFailGuid(tbDrawItemsImage leftCtrl,tbDrawItemsImage rightCtrl, string rightContent, string tipImageName,float promptWidth = 210)
		{
			if(leftCtrl != null) 
			{
				leftCtrl.Reset ();
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("no-network.png"),LeftMargin = 0 });               
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString ("Common_LinkedFail_Prompt"),Alignment=NSTextAlignment.Left,Margin = new CGRect(0, 0, promptWidth, 0),LeftMargin=0});
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Button,  Content = ResourcesHelper.GetString ("Common_Retry"), ButtonKey = "reload",TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular,ButtonBackground = ResourcesHelper.GetImage ("Button_Normal_Green.png"),TopMargin=30,LeftMargin=0});
				leftCtrl.NeedsDisplay = true;
				leftCtrl.RebindCursor();
			}
			if(rightCtrl != null) 
			{
				rightCtrl.Reset();
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage (tipImageName)});               
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = ResourcesHelper.GetString (rightContent),TextFont=ThemeFont.SystemFontRegular});               
				rightCtrl.NeedsDisplay = true;
				rightCtrl.RebindCursor();
			}
		}


		/// <summary>
		/// Needs a non-null panel; its items are replaced with the select-device image and prompt.
		/// </summary>
		public static void SetSelectDeviceGuid(tbDrawItemsImage rightCtrl)
		{
			rightCtrl.Reset();
			rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("selectdevice.png") });               
			rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = ResourcesHelper.GetString ("Common_Device_Select"), TextFont=ThemeFont.SystemFontRegular});               
			rightCtrl.NeedsDisplay = true;
			rightCtrl.RebindCursor ();
		}

		/// <summary>
		/// Unlike most methods here, this one adds to whatever items the panels already hold: it
		/// does not Reset, set NeedsDisplay or call RebindCursor, so earlier items stay and no
		/// redraw is requested here. leftContent and rightContent are resource keys looked up
		/// through ResourcesHelper.GetString.
		/// </summary>
		public static void SetNotRecordGuid(tbDrawItemsImage leftCtrl, tbDrawItemsImage rightCtrl, string leftContent, string rightContent,string rightIcon)
		{
			if (leftCtrl != null)
			{
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = ResourcesHelper.GetString (leftContent)});
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Button,  Content = ResourcesHelper.GetString ("Common_Retry"), ButtonKey = "reload",TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular,ButtonBackground = ResourcesHelper.GetImage ("Button_Normal_Green.png"),TopMargin=30});
			}
			if (rightCtrl != null)
			{
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content =ResourcesHelper.GetImage (rightIcon),IsReferenceMargin=true });               
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content =ResourcesHelper.GetString (rightContent),Alignment=NSTextAlignment.Center,LeftMargin=76,RightMargin=76, });               
			}


		}

		/// <summary>
		/// Builds the storage-authorization guide in one panel: an optional title, a localized
		/// heading, body text, an underlined help link keyed "gotohelp", an image, and an optional
		/// Retry keyed "reload_root_node". The heading's top margin is 0 without a title and 30
		/// with one, so the gap appears only when there is text above it.
		/// </summary>
		public static void SetFileAuthorizeGuid(tbDrawItemsImage guidCtrl, string title = "", bool reTry = true)
		{
			if (guidCtrl != null)
			{
				guidCtrl.Reset();
                if (title.IsNotEmpty())
                {
                    guidCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = title, Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextFont = ThemeFont.SystemFontRegular, TextColor = ThemeColor.Black });
                }
                guidCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_TitleFor6x".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextFont = ThemeFont.SystemFontOfSize(14), TextColor = ThemeColor.Black, TopMargin = title.IsEmpty() ? 0 : 30 });
                guidCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_ContentFor6x".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextColor = ThemeColor.DarkGray });
                guidCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(), Alignment = NSTextAlignment.Left, TextColor = ThemeColor.BlueColor, HasUnderLine = true, ButtonKey = "gotohelp", LeftMargin = 76, RightMargin = 76 });
                guidCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("icon_auth_storage.png"), IsReferenceMargin = true,TopMargin = 30 });
                if (reTry)
                {
                    guidCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = ResourcesHelper.GetString("Common_Retry"), ButtonKey = "reload_root_node", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"), TopMargin = 60 });
                }
                guidCtrl.NeedsDisplay = true;
				guidCtrl.RebindCursor();
			}
		}

		/// <summary>
		/// Both panels show the Common.Device_Address_Restricted string formatted with deviceName.
		/// The right panel uses left-aligned text with side margins of 76 and sets its MarginTop to
		/// 60.
		/// </summary>
		public static void SetNeedUpdateDeviceGuid(tbDrawItemsImage leftImage,tbDrawItemsImage rightImage,string deviceName)
        {
            if (leftImage != null) 
			{
				leftImage.Reset();
				leftImage.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("locked-icon.png") });               
				leftImage.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content =string.Format ("Common.Device_Address_Restricted".LocalString (), deviceName) });               
				leftImage.NeedsDisplay = true;
				leftImage.RebindCursor();
			}

			if (rightImage != null)
            {
                rightImage.Reset();
				rightImage.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = string.Format ("Common.Device_Address_Restricted".LocalString (), deviceName),
                    Alignment=NSTextAlignment.Left,LeftMargin=76,RightMargin=76,TopMargin=30, TextFont = ThemeFont.SystemFontOfSize(13)});               
                rightImage.MarginTop = 60;
                rightImage.NeedsDisplay = true;
				rightImage.RebindCursor();
			}
		}

        /// <summary>
        /// The left panel matches SetNeedUpdateDeviceGuid. The right panel instead shows
        /// pic_unavailable.png above the text and leaves MarginTop unchanged.
        /// </summary>
        public static void SetRiskControlGuid(tbDrawItemsImage leftCtrl, tbDrawItemsImage rightCtrl,string deviceName)
        {
            if (leftCtrl != null)
            {
                leftCtrl.Reset();
                leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("locked-icon.png") });
                leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = string.Format("Common.Device_Address_Restricted".LocalString(), deviceName) });
                leftCtrl.NeedsDisplay = true;
                leftCtrl.RebindCursor();
            }

            if (rightCtrl != null)
            {
                rightCtrl.Reset();
            	rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("pic_unavailable.png") });               
			    rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text, TextFont = ThemeFont.SystemFontRegular,  Content = string.Format ("Common.Device_Address_Restricted".LocalString (), deviceName), TopMargin=30});               
                rightCtrl.NeedsDisplay = true;
                rightCtrl.RebindCursor();
            }
        }

        /// <summary>
        /// Single-panel helper. An empty iconName or textName leaves that item out, so both empty
        /// gives a blank panel. textName is a resource key, not display text, and the panel must be
        /// non-null.
        /// </summary>
        public static void SetSampleGuid(tbDrawItemsImage guidCtrl,string iconName, string textName)
		{
			guidCtrl.Reset();
			if(iconName.IsNotEmpty()) 
			{
				guidCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage (iconName) });
			}
			if(textName.IsNotEmpty()) 
			{
				guidCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = ResourcesHelper.GetString (textName), TextFont=ThemeFont.SystemFontRegular});
			}
			guidCtrl.NeedsDisplay = true;
			guidCtrl.RebindCursor();
		}

		/// <summary>
		/// Both panels must be non-null. The left panel always shows Query-Result.png, and every
		/// text argument is a resource key.
		/// </summary>
		public static void SetQueryNoRecordGuid(tbDrawItemsImage leftCtrl, tbDrawItemsImage rightCtrl, string leftText, string rightIconName, string rightText)
		{
		    leftCtrl.Reset ();
			leftCtrl.DrawItems.Add (new DrawControl () { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage ("Query-Result.png") });
			leftCtrl.DrawItems.Add (new DrawControl () { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString (leftText) });
            leftCtrl.NeedsDisplay = true;
			leftCtrl.RebindCursor ();

			rightCtrl.Reset ();
			rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage (rightIconName) });               
			rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content =ResourcesHelper.GetString (rightText),TextFont=ThemeFont.SystemFontRegular});               
			rightCtrl.NeedsDisplay = true;
			rightCtrl.RebindCursor();
		}

		/// <summary>
		/// The left panel gets a locked icon, the textName resource string and a Retry keyed
		/// "reload". The right panel is the authorization guide of SetFileAuthorizeGuid, without a
		/// title or Retry and using icon_auth_trustme.png. textName affects only the left side.
		/// </summary>
		public static void SetNotCallLogGuid(tbDrawItemsImage leftCtrl,tbDrawItemsImage rightCtrl, string textName)
		{
			if (leftCtrl != null)
			{
				leftCtrl.Reset ();
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("locked-icon.png") });
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = ResourcesHelper.GetString (textName)});
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Button,  Content = ResourcesHelper.GetString ("Common_Retry"), ButtonKey = "reload",TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular,ButtonBackground = ResourcesHelper.GetImage ("Button_Normal_Green.png"),TopMargin=30});
				leftCtrl.NeedsDisplay = true;
				leftCtrl.RebindCursor();
			}


			if (rightCtrl != null)
			{
				rightCtrl.Reset ();
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text, Content="Common_Device_Authorize_TitleFor6x".LocalString(),Alignment=NSTextAlignment.Left,LeftMargin=76,RightMargin=76,TextFont=ThemeFont.SystemFontOfSize(14),TextColor=ThemeColor.Black});               
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = "Common_Device_Authorize_ContentFor6x".LocalString(),Alignment=NSTextAlignment.Left,LeftMargin=76,RightMargin=76,TextColor=ThemeColor.DarkGray });
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(), Alignment = NSTextAlignment.Left,TextColor = ThemeColor.BlueColor, HasUnderLine = true, ButtonKey = "gotohelp",LeftMargin=76,RightMargin=76});
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("icon_auth_trustme.png"),IsReferenceMargin=true,TopMargin=30});
    			rightCtrl.NeedsDisplay = true;
				rightCtrl.RebindCursor();
			}
		}



		/// <summary>
		/// Builds the same panels as SetNotCallLogGuid, except that the left text has side margins
		/// of 18.
		/// </summary>
		public static void SetAuthorizedGuidFor6x(tbDrawItemsImage leftCtrl, tbDrawItemsImage rightCtrl, string textName)
		{
			if (leftCtrl != null)
			{
				leftCtrl.Reset ();
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("locked-icon.png") });
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text, LeftMargin=18,RightMargin=18,  Content = ResourcesHelper.GetString (textName)});
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Button,  Content = ResourcesHelper.GetString ("Common_Retry"), ButtonKey = "reload",TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular,ButtonBackground = ResourcesHelper.GetImage ("Button_Normal_Green.png"),TopMargin=30});
				leftCtrl.NeedsDisplay = true;
				leftCtrl.RebindCursor();
			}

		
			if (rightCtrl != null)
			{
				rightCtrl.Reset ();
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text, Content="Common_Device_Authorize_TitleFor6x".LocalString(),Alignment=NSTextAlignment.Left,LeftMargin=76,RightMargin=76,TextFont=ThemeFont.SystemFontOfSize(14),TextColor=ThemeColor.Black});               
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = "Common_Device_Authorize_ContentFor6x".LocalString(),Alignment=NSTextAlignment.Left,LeftMargin=76,RightMargin=76,TextColor=ThemeColor.DarkGray });
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(), Alignment = NSTextAlignment.Left,TextColor = ThemeColor.BlueColor, HasUnderLine = true, ButtonKey = "gotohelp",LeftMargin=76,RightMargin=76});
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("icon_auth_trustme.png"),IsReferenceMargin=true,TopMargin=30});
    			rightCtrl.NeedsDisplay = true;
				rightCtrl.RebindCursor();
			}



		}


		/// <summary>
		/// The left panel always uses locked-icon.png, and leftPrompt is drawn as literal text, not
		/// looked up as a resource key. The right panel stacks rightTitle, rightPrompt and the
		/// image named rightImageName, using a ReferenceMarginWidth of 60, followed by two optional
		/// items.
		/// </summary>
		public static void SetDeviceNoRemoteAccess(tbDrawItemsImage leftCtrl, string leftPrompt, string leftImageName,tbDrawItemsImage rightCtrl,string rightTitle,string rightPrompt,string rightImageName,bool allowRightRetryButton = false,string viewdetailButton = "")
		{
			if (leftCtrl != null)
			{
				leftCtrl.Reset ();
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage ("locked-icon.png") });
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,LeftMargin=18,RightMargin=18,  Content = leftPrompt,Alignment= NSTextAlignment.Center});
				leftCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Button,  Content = ResourcesHelper.GetString ("Common_Retry"), ButtonKey = "reload",TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular,ButtonBackground = ResourcesHelper.GetImage ("Button_Normal_Green.png"),TopMargin=30});
				leftCtrl.NeedsDisplay = true;
				leftCtrl.RebindCursor();
			}


			if (rightCtrl != null)
			{
				rightCtrl.Reset ();
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text, Content=rightTitle,Alignment=NSTextAlignment.Left,LeftMargin=76,RightMargin=76,TopMargin=15,TextFont=AppKit.NSFont.SystemFontOfSize(16),TextColor=ThemeColor.Black});               
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,  Content = rightPrompt,Alignment=NSTextAlignment.Left,LeftMargin=76,RightMargin=76,TopMargin=15,TextColor=ThemeColor.DarkGray ,TextFont=AppKit.NSFont.SystemFontOfSize(13)});
				rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Image,  Content = ResourcesHelper.GetImage (rightImageName),IsReferenceMargin=true,ReferenceMarginWidth=60,TopMargin=15});
			    if (allowRightRetryButton)
				{
					// The right Retry uses the ThreePart background style with ButtonSplit
					// "12,0,12,0", a separated width of 80 and a separated height of 6. It shares
					// the "reload" key with the left Retry.
					rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Button,  Content = ResourcesHelper.GetString ("Common_Retry"), ButtonKey = "reload",TextColor = ThemeColor.LightBlueColor, TextFont = ThemeFont.SystemFontRegular,ButtonBackground = "Button_Round_Normal".LocalImage(),ButtonWidthSeparated=80,ButtonHeightSeparated=6,ButtonSplit="12,0,12,0",ButtonBackgroundStyle=DrawControlButtonBackgroundStyle.ThreePart,TopMargin=30,LeftMargin=0});
				}
				if (viewdetailButton.IsNotEmpty ())
				{
					// A detail string that contains both '<' and '>' is parsed by ToLinkNodes and
					// drawn as gray text carrying those nodes, with the first node's value as its
					// content; ToLinkNodes must return at least one node, since nodes[0] is read.
					// Any other string becomes an underlined, link-colored button keyed "view";
					// for example, "Details" takes that path.
					if (viewdetailButton.IndexOf ("<", StringComparison.OrdinalIgnoreCase) >= 0 && viewdetailButton.IndexOf (">", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						List<AttributeNode> nodes = viewdetailButton.ToLinkNodes ();
						rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text, Content = nodes [0].Value,Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TopMargin = 20,LinkNodes=nodes,TextColor=ThemeColor.DarkGray });
					}
					else
					{
						rightCtrl.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Button, Content = viewdetailButton, ButtonKey = "view", TextColor = ThemeColor.LinkUrlColor, TextFont = ThemeFont.SystemFontRegular,HasUnderLine=true,TopMargin=20 ,LeftMargin=0});
					}
				}
				rightCtrl.NeedsDisplay = true;
				rightCtrl.RebindCursor();
			}
		}


		/// <summary>
		/// On the left, foriOS replaces the unbound message with the leftGuidTextForiOS string in
		/// gray, and adds the unbound message below it only when hasAndroid is false. On the right,
		/// hasAndroid selects the Android image and text; otherwise the panel shows
		/// rightGuidImageName, rightGuidText and a "how to bind" button keyed "bindingdevice".
		/// Example: foriOS true with hasAndroid false gives image, gray iOS text and unbound text
		/// on the left, and the default guide with the binding button on the right.
		/// </summary>
		public static void SetBindDeviceGuid(tbDrawItemsImage leftGuid,tbDrawItemsImage rightGuid, string rightGuidText, string rightGuidImageName, bool foriOS = false, bool hasAndroid = false, string rightHasAndroidGuidText = "", string rightHasAndroidGuidImage = "", string leftGuidImage = "no_device_icon.png", string leftGuidTextForiOS = "Common_NotSupport_iOS")
		{
			if (leftGuid != null)
			{
				leftGuid.Reset();
				leftGuid.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage(leftGuidImage) });
				if (foriOS)
				{
					leftGuid.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,TextColor=ThemeColor.Gray,  Content = ResourcesHelper.GetString (leftGuidTextForiOS)});
					if(!hasAndroid) 
					{
						leftGuid.DrawItems.Add (new DrawControl () {DrawType = DrawControlTypeEnum.Text,Content = ResourcesHelper.GetString ("Common_UnboundedDevice")});
					}
				}
				else
				{
					leftGuid.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("Common_UnboundedDevice") });
				}
				leftGuid.NeedsDisplay = true;
				leftGuid.RebindCursor();
			}

			if (rightGuid != null)
			{
				rightGuid.Reset();
                if (hasAndroid)
				{
					rightGuid.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage(rightHasAndroidGuidImage) });
					rightGuid.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString(rightHasAndroidGuidText), TextFont = ThemeFont.SystemFontRegular });
				}
				else
				{
					rightGuid.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage(rightGuidImageName) });
					rightGuid.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString(rightGuidText) });
					rightGuid.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = ResourcesHelper.GetString("Common_Howto_bingingDevice"), TextColor = ThemeColor.LinkUrlColor, TextFont = ThemeFont.SystemFontOfSize(12), ButtonImageAlignment = NSImageAlignment.Left, ButtonKey = "bindingdevice" });
				}
				rightGuid.NeedsDisplay = true;
				rightGuid.RebindCursor();
			}
		}

	}
}
