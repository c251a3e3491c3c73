/*
 * Removes a device from shared managers and checks a server for a newer app version, then shows an
 * update window or a "latest version" alert. CheckSoftUpdate puts off the check while the app is
 * in a full-screen space. Otherwise it requests the update URL on a BackgroundWorker, and its
 * completion handler parses the JSON reply into AirSoftUpdateArgs and decides whether to show
 * UpdateSoftController.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

using SeldeVia;
using System.ComponentModel;

namespace GarroVik
{
    public class AirHelperEx:AirHelper
    {
		public static void DisposeDevice(string deviceId)
		{
            // All four removals share one try, so an exception from an earlier manager skips the
            // later ones and is only logged.
            try
			{
				AirMirrorManager.Shares.Remove(deviceId, true, true);
				AirIMEManager.Shares.Remove(deviceId, false, true);
				AirCloudManager.Shares.Remove(deviceId);
				AirFileManager.Shares.Remove(deviceId);
			}
			catch(Exception ex)
			{
                Log.Warning(ex, "DisposeDevice");
			}
		}
		public static void CheckSoftUpdate(bool showPrompt, string upgradeUrl, bool isForceCheck, bool allowsForceUpdate)
		{
			
			// The flag records that the check is being skipped because of a full-screen space, and
			// the method returns in that case.
			AirConfig.Shares.CheckSoftUpdateWhenExitFullScreenAppSpace = AirConfig.Shares.IsOnFullScreenAppSpace;
			if (AirConfig.Shares.CheckSoftUpdateWhenExitFullScreenAppSpace)
				return;
			
			string ver = Common.GetSoftVersion();
			int innerVer = Common.GetVersionNumber();
			string sysver = Common.GetMacOSVersion();
			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += (sender, e) =>
			{
				try
				{
					// Format arguments 0 to 5 are the version, the Mac device type, the
					// URL-encoded channel id, the inner version number, 1 for beta builds or 0,
					// and the language name. On failure e.Result stays null and the completion
					// handler does nothing.
					string targetUrl = string.Format(upgradeUrl ?? AirSetting.UrlCheckUpgrade, ver, (int)(AirDeviceType.Mac), WebHelper.Share.UrlEncode(Common.GetChannelID()), innerVer, Common.IsBeta ? 1 : 0, AirConfig.Shares.CLanguageName);
					e.Result = WebHelper.Share.GetString(targetUrl);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "CheckSoftUpdate");
				}
			};
			bw.RunWorkerCompleted += (sender, e) =>
			{

				try
				{
					if (e.Result != null)
					{
						var er = e.Result as ExecuteResult;
						if (er.NoError)
						{
							var json = JsonParser.ParseString(er.ToString());
							if (json != null && json.ContainsKey("code"))
							{
								if (json.GetInt("code") == 1)
								{
									JsonObject jData = json.GetObject("data");
									if (jData != null)
									{
										AirSoftUpdateArgs args = new AirSoftUpdateArgs()
										{
											CurrentVersion = ver,
											NewVersion = jData.GetString("app_ver"),
											InnerVersion = jData.GetInt("inner_ver"),
											CanIgnore = jData.GetBool("can_ignore"),
											IsForce = jData.GetBool("force_update"),
											HashCode = jData.GetString("md5"),
											FileUrl = jData.GetString("url_download"),
											UpdateLogUrl = jData.GetString("url_updatelog"),
											NavigateUrl = jData.GetString("url_navigate"),
										};
										// When forced updates are not allowed, the update is
										// treated as optional, so the ignore rule below can apply.
										// Example: not a forced check, can_ignore true, inner_ver
										// 120 and IgnoreVersion 120 returns silently.
										if (!allowsForceUpdate)
											args.IsForce = false;

										if (!isForceCheck
											&& !args.IsForce
											&& args.CanIgnore
											&& AirConfig.Shares.IgnoreVersion == args.InnerVersion)
										{
											return;
										}
										UpdateSoftController usc = AppDelegate.Share.UpdateSoftController;

										// An update window already on screen is left in place
										// rather than replaced.
										if (usc != null && usc.Window.IsVisible)
										{
											return;
										}
										AppDelegate.Share.UpdateSoftController = new UpdateSoftController(args);
										AppDelegate.Share.UpdateSoftController.Window.Level = NSWindowLevel.PopUpMenu;
										NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
										// A forced update runs the window in a modal session; an
										// optional one is shown only when the main window
										// controller exists.
										if (args.IsForce)
										{
											NSApplication.SharedApplication.BeginModalSession(AppDelegate.Share.UpdateSoftController.Window);
										}
										else
										{
											if (AppDelegate.Share.MWController != null)
												AppDelegate.Share.UpdateSoftController.ShowWindow(AppDelegate.Share.MWController.MainWindow);
										}
									}
									// A code of 1 ends here even when data is missing, so no
									// prompt appears.
									return;
								}
								// Any other code means no update is offered; the alert appears
								// only when showPrompt is set.
								if (showPrompt)
								{
									AirAlert alert = new AirAlert(Common.GetApplicationName(), ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Main_LatestVersion"));
									alert.Alert.RunModal();
								}
							}
							return;
						}
						Log.Information("CheckSoftUpdate->Code={0},Message={1}", er.ReturnCode, er.Message);
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "CheckSoftUpdate");
				}
			};
			bw.RunWorkerAsync();
		}
    }
}
