/*
 * Builds the placeholder and guidance screens shown in tbDrawItemsImage controls, and collects
 * AppKit helpers for slide animations, popup menus, attributed and text-view styling, service
 * error alerts and a background avatar fetch. Most Set...Guid methods reset a control, append
 * DrawControl items in the order they should appear, then set NeedsDisplay and call RebindCursor.
 * Some only append, so the caller must clear and redraw the control itself. Buttons are tagged
 * with ButtonKey strings such as "reload", "gotohelp", "howto" or "view". The avatar helper does
 * its network and file work on a ThreadManager thread keyed per device and touches views only
 * through the main thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using CoreImage;
using ObjCRuntime;
using System.Threading;

namespace GarroVik
{
	using SC = ResourcesHelper;
	using static NSImage_Extension;

	public class WinHelper
	{
		/// <summary>
		/// Mouse enter, exit and move events are tracked at all times, and InVisibleRect makes
		/// AppKit use the view's visible rect, so the tracking area follows resizes without being
		/// rebuilt.
		/// </summary>
		public const NSTrackingAreaOptions TrackingAreaOptions = (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect);

		public static AirAlert ShowServicesErrorTip(string errorJson, bool showTip = true)
		{
			// Parses the raw JSON and hands it to the JsonObject overload, so both forms share the
			// same alert building and showing rules.
			return ShowServicesErrorTip(JsonParser.ParseString(errorJson), showTip);
		}

		/// <summary>
		/// Returns null and shows nothing unless the dictionary holds a "custom_info" object.
		/// Otherwise the alert is built from its title, body and buttons array.
		/// </summary>
		public static AirAlert ShowServicesErrorTip(JsonObject dict, bool showTip = true)
		{
			AirAlert retValue = null;
			var custom_info = dict.GetObject("custom_info");
			if (custom_info != null)
			{
				var title = custom_info.GetString("title");
				var body = custom_info.GetString("body");
				var buttons = custom_info.GetArray("buttons");
				var defaultbutton = "";
				var alertnatebutton = "";
				var otherbutton = "";
				// The first three buttons fill the default, alternate and other slots in array
				// order, and later buttons get no slot. For example, [OK, Later, Help, More] gives
				// OK, Later and Help, and More is dropped. A button with an empty title leaves its
				// slot empty, so the next button takes that same slot.
				foreach (IJsonType button in buttons)
				{
					var btn = button.ToObject<JsonObject>();

					if (defaultbutton.IsEmpty())
						defaultbutton = btn.GetString("title");
					else if (alertnatebutton.IsEmpty())
						alertnatebutton = btn.GetString("title");
					else if (otherbutton.IsEmpty())
						otherbutton = btn.GetString("title");
				}
				retValue = new AirAlert(title, defaultbutton, alertnatebutton, otherbutton, body);
				// When the alert is answered, the clicked code is mapped back to a button by
				// comparing each button's title with the title stored for that slot. Buttons
				// without an "event" object are passed over. The first match in array order
				// decides the result, so of two buttons with the same title only the earlier one's
				// event is used.
				retValue.Action = (buttoncode) =>
				{
					foreach (IJsonType button in buttons)
					{
						var btn = button.ToObject<JsonObject>();
						var buttonTitle = btn.GetString("title");
						var action = btn.GetObject("event");

						if (action != null)
						{
							var url = action.GetString("url");
							var name = action.GetString("name");

							// && binds tighter than ||, so each line pairs one button code with
							// the title held in its own slot.
							if (buttoncode == AirAlert.DefaultButton && buttonTitle.Compare(defaultbutton) ||
								 buttoncode == AirAlert.AlternateButton && buttonTitle.Compare(alertnatebutton) ||
								 buttoncode == AirAlert.OtherButton && buttonTitle.Compare(otherbutton))
							{
								// An event named "close" stops the search without opening
								// anything, so the alert just dismisses. Any other named event
								// opens its url through AirHelper.OpenUrl.
								if (name.Compare("close"))
									break;

								AirHelper.OpenUrl(url, true);

								break;
							}
						}
					}
				};

				// The alert is built and returned even when showTip is false, so a caller can show
				// it later or change it first.
				if (showTip)
					AirSocket.Shares.ShowAlert(retValue);
			}

			return retValue;
		}

		/// <summary>
		/// Appends the update image, the update text and a "howto" button with its icon on the
		/// right. There is no Reset or NeedsDisplay here, so the caller must clear the control
		/// beforehand and redraw it afterwards.
		/// </summary>
		public static void SetUpdateDeviceGuid(tbDrawItemsImage rightImage)
		{
			rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("update-guid-logo.png") });
			rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString("Common_Device_Update"), TextFont = ThemeFont.SystemFontRegular });
			rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = SC.GetString("Common_HowtoUpdate_Text"), TextColor = ThemeColor.BlueColor, TextFont = ThemeFont.SystemFontRegular, ButtonImage = SC.GetImage("update-icon.png"), ButtonImageAlignment = NSImageAlignment.Right, ButtonKey = "howto" });
		}

		/// <summary>
		/// 界面加载中
		/// </summary>
		public static void SetLoaddingGuid(tbDrawItemsImage leftImage)
		{
			// Reset first, so the spinner is the only item drawn. Then the control is marked for
			// redraw before its animation is started.
			leftImage.Reset();
			leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.ProgressIndicator, Radius = 8, Radian = 120, TextColor = ThemeColor.DarkGray, LineWidth = 2 });
			leftImage.NeedsDisplay = true;

			leftImage.StartAnimation();
		}

		/// <summary>
		/// 界面加载失败
		/// </summary>
		public static void SetLoadFailGuid(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string fromModule, string tipImageName, float promptWidth = 210f)
		{
			// Either side may be null and is then left untouched, which lets a caller refresh just
			// one panel.
			if (leftImage != null)
			{
				leftImage.Reset();
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("no-network.png"), LeftMargin = 0 });
				// The prompt is left-aligned, and promptWidth, 210 by default, is passed as the
				// width of this text item's Margin rectangle.
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString("Common_LinkedFail_Prompt"), Alignment = NSTextAlignment.Left, Margin = new CGRect(0, 0, promptWidth, 0), LeftMargin = 0 });
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = SC.GetString("Common_Retry"), ButtonKey = "reload", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = SC.GetImage("Button_Normal_Green.png"), TopMargin = 30, LeftMargin = 0 });
				leftImage.NeedsDisplay = true;
				// RebindCursor is called only after the new items, including the "reload" button,
				// are in place.
				leftImage.RebindCursor();
			}

			if (rightImage != null)
			{
				rightImage.Reset();
				// tipImageName and fromModule are resource names looked up through SC, not literal
				// image paths or display text.
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage(tipImageName) });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString(fromModule), TextFont = ThemeFont.SystemFontRegular });
				rightImage.NeedsDisplay = true;
				rightImage.RebindCursor();
			}
		}

		/// <summary>
		/// 未选择设备
		/// </summary>
		public static void SetSelectDeviceGuid(tbDrawItemsImage rightImage)
		{
			// Only appends the image and the prompt, with no Reset or redraw, so the caller clears
			// the control and sets NeedsDisplay.
			rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("selectdevice.png") });
			rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString("Common_Device_Select"), TextFont = ThemeFont.SystemFontRegular });
		}

		/// <summary>
		/// 未记录会话
		/// </summary>
		public static void SetNotRecordGuid(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string leftContent, string rightContent, string rightIcon)
		{
			// Appends without Reset or redraw on both sides. leftContent and rightContent are
			// resource keys. The right text is centred between 76-point side margins under an
			// IsReferenceMargin image.
			if (leftImage != null)
			{
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString(leftContent) });
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = SC.GetString("Common_Retry"), ButtonKey = "reload", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = SC.GetImage("Button_Normal_Green.png"), TopMargin = 30 });

			}
			if (rightImage != null)
			{
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage(rightIcon), IsReferenceMargin = true });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString(rightContent), Alignment = NSTextAlignment.Center, LeftMargin = 76, RightMargin = 76 });
			}
		}

		/// <summary>
		/// 文件授权引导
		/// </summary>
		public static void SetFileAuthorizeGuid(tbDrawItemsImage rightImage, string title = "", Boolean reTry = true)
		{
			// Unlike most helpers here, title is shown as given rather than looked up. When it is
			// empty, no title line is added and the following heading gets a TopMargin of 0
			// instead of 30, so the layout does not keep a gap for the missing line.
			if (rightImage != null)
			{
				rightImage.Reset();
				if (title.IsNotEmpty())
					rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = title, Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextFont = ThemeFont.SystemFontRegular, TextColor = ThemeColor.Black });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_TitleFor6x".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextFont = ThemeFont.SystemFontOfSize(14f), TextColor = ThemeColor.Black, TopMargin = title.IsEmpty() ? 0 : 30 });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_ContentFor6x".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextColor = ThemeColor.DarkGray });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(), Alignment = NSTextAlignment.Left, TextColor = ThemeColor.BlueColor, HasUnderLine = true, ButtonKey = "gotohelp", LeftMargin = 76, RightMargin = 76 });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("icon_auth_storage.png"), IsReferenceMargin = true, TopMargin = 30 });
				// This retry button uses the key "reload_root_node", not "reload", so a click on
				// it can be told apart from the other retry buttons.
				if (reTry)
					rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = SC.GetString("Common_Retry"), ButtonKey = "reload_root_node", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = SC.GetImage("Button_Normal_Green.png"), TopMargin = 60 });
				rightImage.NeedsDisplay = true;
				rightImage.RebindCursor();
			}
		}

		/// <summary>
		/// 未授权问候记录
		/// </summary>
		public static void SetNotCallLogGuid(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string fromModule)
		{
			// Both sides are reset, but neither is marked for redraw or rebound, so the caller
			// must set NeedsDisplay and call RebindCursor. The right side repeats the
			// authorization texts with a different image and no retry button.
			if (leftImage != null)
			{
				leftImage.Reset();
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("locked-icon.png") });
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString(fromModule) });
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = SC.GetString("Common_Retry"), ButtonKey = "reload", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = SC.GetImage("Button_Normal_Green.png"), TopMargin = 30 });
			}
			if (rightImage != null)
			{
				rightImage.Reset();
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_TitleFor6x".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextFont = ThemeFont.SystemFontOfSize(14f), TextColor = ThemeColor.Black });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_ContentFor6x".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextColor = ThemeColor.DarkGray });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(), Alignment = NSTextAlignment.Left, TextColor = ThemeColor.BlueColor, HasUnderLine = true, ButtonKey = "gotohelp", LeftMargin = 76, RightMargin = 76 });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("icon_auth_trustme.png"), IsReferenceMargin = true, TopMargin = 30 });
			}
		}

		/// <summary>
		/// 已授权
		/// </summary>
		public static void SetAuthorizedGuidFor6x(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string fromModule)
		{
			// Builds the same items as SetNotCallLogGuid but without Reset, so they are appended
			// after whatever the controls already hold. The left prompt here also has 18-point
			// side margins.
			if (leftImage != null)
			{
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("locked-icon.png") });
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, LeftMargin = 18, RightMargin = 18, Content = SC.GetString(fromModule) });
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = SC.GetString("Common_Retry"), ButtonKey = "reload", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = SC.GetImage("Button_Normal_Green.png"), TopMargin = 30 });
			}
			if (rightImage != null)
			{
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_TitleFor6x".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextFont = ThemeFont.SystemFontOfSize(14f), TextColor = ThemeColor.Black });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_ContentFor6x".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextColor = ThemeColor.DarkGray });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(), Alignment = NSTextAlignment.Left, TextColor = ThemeColor.BlueColor, HasUnderLine = true, ButtonKey = "gotohelp", LeftMargin = 76, RightMargin = 76 });
				rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("icon_auth_trustme.png"), IsReferenceMargin = true, TopMargin = 30 });
			}
		}

		/// <summary>
		/// 设备未开启远控
		/// </summary>
		public static void SetDeviceNoRemoteAccess(tbDrawItemsImage leftCtrl, string leftPrompt, string leftImageName, tbDrawItemsImage rightCtrl, string rightTitle, string rightPrompt, string rightImageName, Boolean allowRightRetryButton = false, string viewdetailButton = "")
		{
			// leftPrompt, rightTitle and rightPrompt are shown as given, while image names still
			// go through SC. The left control is redrawn but not rebound. The right control gets
			// both.
			if (leftCtrl != null)
			{
				leftCtrl.Reset();
				leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage("locked-icon.png") });
				leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, LeftMargin = 18f, RightMargin = 18f, Content = leftPrompt, Alignment = NSTextAlignment.Center });
				leftCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = SC.GetString("Common_Retry"), ButtonKey = "reload", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = SC.GetImage("Button_Normal_Green.png"), TopMargin = 30 });
				leftCtrl.NeedsDisplay = true;
			}
			if (rightCtrl != null)
			{
				rightCtrl.Reset();
				rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = rightTitle, Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TopMargin = 15, TextFont = NSFont.SystemFontOfSize(16), TextColor = ThemeColor.Black });
				rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = rightPrompt, Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TopMargin = 15, TextColor = ThemeColor.DarkGray, TextFont = NSFont.SystemFontOfSize(13) });
				rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage(rightImageName), IsReferenceMargin = true, ReferenceMarginWidth = 60, TopMargin = 15 });
				if (allowRightRetryButton)
				{
					// This optional retry button uses a three-part stretchable background with its
					// own size and split values, instead of the green image used by the left retry
					// button.
					rightCtrl.DrawItems.Add(
						new DrawControl()
						{
							DrawType = DrawControlTypeEnum.Button,
							Content = SC.GetString("Common_Retry"),
							ButtonKey = "reload",
							TextColor = ThemeColor.LightBlueColor,
							TextFont = ThemeFont.SystemFontRegular,
							ButtonBackground = "Button_Round_Normal".LocalImage(),
							ButtonWidthSeparated = 80,
							ButtonHeightSeparated = 6,
							ButtonSplit = "12,0,12,0",
							ButtonBackgroundStyle = DrawControlButtonBackgroundStyle.ThreePart,
							TopMargin = 30,
							LeftMargin = 0
						});
				}
				if (!viewdetailButton.IsEmpty())
				{
					// Only the presence of both '<' and '>' is tested, not their order. A match is
					// split by ToLinkNodes, and the first node's Value becomes the visible text
					// while the whole list drives the links. Any other text becomes a plain
					// underlined button with key "view".
					if (viewdetailButton.IndexOf("<", StringComparison.Ordinal) >= 0 && viewdetailButton.IndexOf(">", StringComparison.Ordinal) >= 0)
					{
						var contentAndUrl = viewdetailButton.ToLinkNodes();
						rightCtrl.DrawItems.Add(
							new DrawControl()
							{
								DrawType = DrawControlTypeEnum.Text,
								Content = contentAndUrl[0].Value,
								Alignment = NSTextAlignment.Left,
								LeftMargin = 76,
								RightMargin = 76,
								TopMargin = 20,
								LinkNodes = contentAndUrl,
								TextColor = ThemeColor.DarkGray
							});
					}
					else
					{
						rightCtrl.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = viewdetailButton, ButtonKey = "view", TextColor = ThemeColor.LinkUrlColor, TextFont = ThemeFont.SystemFontRegular, HasUnderLine = true, TopMargin = 20, LeftMargin = 0 });
					}
				}
				rightCtrl.NeedsDisplay = true;
				rightCtrl.RebindCursor();
			}
		}

		/// <summary>
		/// 未绑定
		/// </summary>
		public static void SetBindDeviceGuid(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string rightGuidText, string rightGuidImageName, bool foriOS = false, bool hasAndroid = false, string rightHasAndroidGuidText = "", string rightHasAndroidGuidImage = "", string leftGuidImage = "no_device_icon.png", string leftGuidTextForiOS = "Common_NotSupport_iOS")
		{
			// The left side shows leftGuidImage and then picks its text. With foriOS set, it shows
			// the not-supported text, followed by the unbound text only when hasAndroid is false.
			// Without foriOS, it shows just the unbound text. For example, foriOS and hasAndroid
			// both true leave only the image and the not-supported line.
			if (leftImage != null)
			{
				leftImage.Reset();
				leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage(leftGuidImage) });
				if (foriOS)
				{
					leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, TextColor = ThemeColor.Gray, Content = SC.GetString(leftGuidTextForiOS) });
					if (!hasAndroid)
					{
						leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString("Common_UnboundedDevice") });
					}
				}
				else
				{
					leftImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString("Common_UnboundedDevice") });
				}

				leftImage.NeedsDisplay = true;
				leftImage.RebindCursor();
			}
			if (rightImage != null)
			{
				rightImage.Reset();
				// hasAndroid switches the right side to the alternate image and text pair and
				// drops the "bindingdevice" link button.
				if (hasAndroid)
				{
					rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage(rightHasAndroidGuidImage) });
					rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString(rightHasAndroidGuidText), TextFont = ThemeFont.SystemFontRegular });
				}
				else
				{
					rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = SC.GetImage(rightGuidImageName) });
					rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = SC.GetString(rightGuidText) });
					rightImage.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = SC.GetString("Common_Howto_bingingDevice"), TextColor = ThemeColor.LinkUrlColor, TextFont = ThemeFont.SystemFontOfSize(12f), ButtonImageAlignment = NSImageAlignment.Left, ButtonKey = "bindingdevice" });
				}

				rightImage.NeedsDisplay = true;
				rightImage.RebindCursor();
			}
		}

		/// <summary>
		/// 横向动画
		/// </summary>
		public static void AnimatorViewForX(NSView view, nfloat x, Action action = null)
		{
			try
			{
				// Returns at once when the view already sits at x. Otherwise the view is moved to
				// x with y forced to 0, so any vertical offset is also reset.
				if (view.Frame.Left == x)
					return;

				// Begin and Commit wrap the animator change, so the 0.3 second ease-in-out timing
				// applies to the origin move. Exceptions here are logged, not thrown.
				CATransaction.Begin();
				CATransaction.AnimationDuration = 0.3;
				CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
				(view.Animator as NSView).SetFrameOrigin(new CGPoint(x, 0));
				CATransaction.Commit();
			}
			catch (Exception e) { Log.Warning(e); }

		}

		/// <summary>
		/// 竖向动画
		/// </summary>
		public static void AnimatorViewForY(NSView view, nfloat y, Action action = null)
		{
			// Keeps the current x and animates only y. If the view is already at y, the method
			// returns before the completion block is set, so action is not run in that case.
			if (view.Frame.Top == y)
				return;

			CATransaction.Begin();
			CATransaction.AnimationDuration = 0.3;
			CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
			// The completion block runs action once the animated move finishes. This method has no
			// try/catch, so exceptions reach the caller.
			CATransaction.CompletionBlock = action;
			(view.Animator as NSView).SetFrameOrigin(new CGPoint(view.Frame.Left, y));
			CATransaction.Commit();
		}

		/// <summary>
		/// 显示界面
		/// </summary>
		public static void AnimatorViewShow(NSView view)
		{
			AnimatorViewForX(view, 0);
		}

		/// <summary>
		/// 隐藏界面
		/// </summary>
		public static void AnimatorViewHide(NSView view)
		{
			// Moves the view to minus twice its width, putting it fully left of its superview's
			// origin. For example, width 300 gives x = -600.
			AnimatorViewForX(view, -2 * view.Frame.Width);
		}

		/// <summary>
		/// 动画过度
		/// </summary>
		public static void AnimatorView(NSView view, bool showView)
		{
			// Picks between the show and hide moves with one flag, using the same targets as
			// AnimatorViewShow and AnimatorViewHide.
			if (showView)
				AnimatorViewForX(view, 0);
			else
				AnimatorViewForX(view, -2 * view.Frame.Width);
		}

		/// <summary>
		/// 提醒方式下拉菜单
		/// </summary>
		public enum SelectDevicePopupMenuTypeEnum
		{
			/// <summary>
			/// 无
			/// </summary>
			None,
			/// <summary>
			/// 通知
			/// </summary>
			Notify,
			/// <summary>
			/// 短信
			/// </summary>
			SMS,
			/// <summary>
			/// 问候
			/// </summary>
			Call,
		}

		/// <summary>
		/// 加载设备状态菜单
		/// </summary>
		public static NSMenu GetSelectDevicePopupMenu(AirSocket socket, AirDevice currDevice, SelectDevicePopupMenuTypeEnum popupType, NSButton popupButton, EventHandler callBack)
		{
			// index counts only the devices actually added, so each item's Tag is its position
			// among the added items, not its position in socket.UserDevices.
			var index = 0;
			var menu = new NSMenu();
			try
			{
				var menuItemViews = new List<tbDeviceMenuItemView>();

				socket.UserDevices.ForEach(aitem =>
				{
					// Only Android and iOS devices are listed, and every other device type is
					// skipped.
					if (aitem.DeviceType == AirDeviceType.Android || aitem.DeviceType == AirDeviceType.iOS)
					{
						var menuItem = new NSMenuItem();
						// Every item view gets the same menuItemViews list, which ends up holding
						// all views of this menu once the loop is done.
						var menuitemView = new tbDeviceMenuItemView(aitem, aitem.StatusSmallIcon, menuItem) { MenuItemViews = menuItemViews };

						menuitemView.PopupMenuType = popupType;

						// Picks the badge count that matches the menu type. None has no case, so
						// TipCount keeps its default.
						switch (popupType)
						{
							case SelectDevicePopupMenuTypeEnum.Call:
								menuitemView.TipCount = aitem.TipCountOfCall;
								break;

							case SelectDevicePopupMenuTypeEnum.Notify:
								menuitemView.TipCount = aitem.TipCountOfNotify;
								break;

							case SelectDevicePopupMenuTypeEnum.SMS:
								menuitemView.TipCount = aitem.TipCountOfSMS;
								break;
						}

						menuitemView.StateChanged += (object s1, EventArgs e1) =>
					  	{
						  	var headView = s1 as tbDeviceMenuItemView;
						  	// The callback receives the device as sender, not the view, so
						  	// handlers work directly with the AirDevice.
						  	callBack?.Invoke(headView.Device, EventArgs.Empty);
					  	};

						menuItemViews.Add(menuitemView);
						// Each item is as wide as the popup button's superview minus 1 point, and
						// as tall as CommonSetting.CustomizedMenuItemHeight.
						menuitemView.SetFrameSize(new CGSize(popupButton.Superview.Frame.Width - 1, CommonSetting.CustomizedMenuItemHeight));
						menuItem.View = menuitemView;
						menuItem.Tag = index;
						// The item for the current device is checked, matched by Equals rather
						// than by reference.
						if (aitem.Equals(currDevice))
							menuItem.State = NSCellStateValue.On;

						menu.AddItem(menuItem);
						index++;
					}
				});
			}
			catch (Exception e) { Log.Warning(e); }
			// If an exception is thrown part way, it is logged and the menu is returned with the
			// items added so far.
			return menu;
		}

		/// <summary>
		/// 提示性文字转换
		/// </summary>
		public static NSMutableAttributedString GetPlaceholderAttributedString(string str1, NSTextAlignment textAlignment = NSTextAlignment.Center, float fontSize = 13, NSColor textColor = null, float minimumLineHeight = -1, bool isThin = false, NSLineBreakMode lineBreakMode = NSLineBreakMode.TruncatingMiddle)
		{
			// BeginEditing and EndEditing batch the append and the attribute change into one edit
			// of the string.
			var ret = new NSMutableAttributedString();
			ret.BeginEditing();

			// A null textColor falls back to the RGB colour 161,177,198. isThin chooses the thin
			// system font at the same size.
			var color = textColor ?? ImageHelper.NSColorFromRgb(161, 177, 198);
			var font = isThin ? ThemeFont.SystemFontOfSizeThin(fontSize) : ThemeFont.SystemFontOfSize(fontSize);
			ret.Append(new NSAttributedString(str1, font: font, foregroundColor: color));

			var paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.LineBreakMode = lineBreakMode;
			paragraphStyle.Alignment = textAlignment;
			// -1 is the sentinel for keeping the paragraph style's default minimum line height.
			// Any other value is applied as given.
			if (minimumLineHeight != -1)
				paragraphStyle.MinimumLineHeight = minimumLineHeight;

			// The paragraph style is added after the text is appended, so the range covers the
			// whole string.
			ret.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, new NSRange(0, ret.Length));

			ret.EndEditing();
			return ret;
		}

		/// <summary>
		/// items and identifiers are split on '|', and identifiers are read at the same position i,
		/// separators included. Every position needs an identifier entry. For items "A|-|B" with
		/// identifiers "a|x|b" and defaultstate 2, B gets index 1 and identifier "b" and is the
		/// checked item.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, EventHandler action, int defaultstate, string identifiers)
		{
			//下拉菜单
			var popupMenu = new NSMenu(name);
			//下拉分类数组
			var strings = items.Split('|');
			//下拉对象唯一标识
			var idenarr = identifiers.Split('|');
			var index = 0;
			// Turning off AutoEnablesItems keeps items enabled regardless of AppKit's automatic
			// menu validation.
			popupMenu.AutoEnablesItems = false;
			popupMenu.Font = ThemeFont.SystemFontOfSize(12);
			//循环增加菜单项
			for (var i = 0; i < strings.Length; i++)
			{
				var switchString = strings[i];
				// An item that is exactly "-" becomes a separator and does not advance index.
				if (switchString.CompareTo("-") == 0)
				{
					popupMenu.AddItem(NSMenuItem.SeparatorItem);
				}
				else
				{
					// The click is delivered through the EventHandler passed to tbNSMenuItem along
					// with the item's index and identifier.
					var menuItem = new tbNSMenuItem(switchString, action, index, idenarr[i]);
					popupMenu.AddItem(menuItem);
					// defaultstate is compared with i, the position that counts separators, and
					// ItemAt(i) looks up that same position in the menu.
					if (i == defaultstate)
					{
						popupMenu.ItemAt(i).State = NSCellStateValue.On;
					}
					index++;
				}
			}

			return popupMenu;
		}

		/// <summary>
		/// Same layout rules as the EventHandler overload, but tbNSMenuItem gets a null handler and
		/// the item's Action is set to the given selector.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, Selector action, int defaultstate, string identifiers)
		{
			//下拉菜单
			var popupMenu = new NSMenu(name);
			//下拉分类数组
			var strings = items.Split('|');
			//下拉对象唯一标识
			var idenarr = identifiers.Split('|');
			var index = 0;
			popupMenu.AutoEnablesItems = false;
			popupMenu.Font = ThemeFont.SystemFontOfSize(12);
			//循环增加菜单项
			for (var i = 0; i < strings.Length; i++)
			{
				var switchString = strings[i];
				if (switchString.CompareTo("-") == 0)
				{
					popupMenu.AddItem(NSMenuItem.SeparatorItem);
				}
				else
				{
					var menuItem = new tbNSMenuItem(switchString, null, index, idenarr[i]) { Action = action };
					popupMenu.AddItem(menuItem);
					if (i == defaultstate)
					{
						popupMenu.ItemAt(i).State = NSCellStateValue.On;
					}
					index++;
				}
			}

			return popupMenu;
		}

		/// <summary>
		/// 创建下拉菜单
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, string eventname, int defaultstate, string identifiers)
		{
			// Builds the selector from its name and then follows the same steps as the Selector
			// overload.
			var action = new Selector(eventname);
			//下拉菜单
			var popupMenu = new NSMenu(name);
			//下拉分类数组
			var strings = items.Split('|');
			//下拉对象唯一标识
			var idenarr = identifiers.Split('|');
			var index = 0;
			popupMenu.AutoEnablesItems = false;
			popupMenu.Font = ThemeFont.SystemFontOfSize(12);
			//循环增加菜单项
			for (var i = 0; i < strings.Length; i++)
			{
				var switchString = strings[i];
				if (switchString.CompareTo("-") == 0)
				{
					popupMenu.AddItem(NSMenuItem.SeparatorItem);
				}
				else
				{
					var menuItem = new tbNSMenuItem(switchString, null, index, idenarr[i]) { Action = action };
					popupMenu.AddItem(menuItem);
					if (i == defaultstate)
					{
						popupMenu.ItemAt(i).State = NSCellStateValue.On;
					}
					index++;
				}
			}

			return popupMenu;
		}

		/// <summary>
		/// 开始动画
		/// </summary>
		public static void StartAnimation(NSWindowController ctrl, CGRect frame)
		{
			//代码效果
			CATransaction.Begin();
			// Animates the window frame over 0.4 seconds with ease in and out, via the window's
			// animator inside one transaction.
			CATransaction.AnimationDuration = 0.4;
			CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);

			(ctrl.Window.Animator as NSPanel).SetFrame(frame, true);
			CATransaction.Commit();
		}

		/// <summary>
		/// 设置文本框占位符
		/// </summary>
		public static void SetTextCellPlaceholder(NSTextField textField, string placeHolder)
		{
			// The autorelease pool around the assignment drains any native objects it creates
			// autoreleased as soon as the block ends.
			using (new NSAutoreleasePool())
			{
				textField.Cell.PlaceholderString = placeHolder;
			}
		}

		/// <summary>
		/// 获得引导里的头像
		/// </summary>
		public static void GetAvatarToImageView(NSView imageView, AirDevice dev, EventHandler callBack = null)
		{
			try
			{
				// Does nothing for a null device or one without a DeviceID, because the thread key
				// is built from the DeviceID.
				if (dev != null && dev.DeviceID.IsNotEmpty())
				{
					var threadKey = "avatar." + dev.DeviceID;
					// The key "avatar." plus the DeviceID allows one fetch per device at a time.
					// While one is alive, a new call is skipped entirely, including its callBack
					// and view update.
					if (!ThreadManager.Shares.IsAlive(threadKey))
					{
						ThreadStart thread = () =>
						{
							try
							{
								// Only Nearby devices without an avatar URL ask the service for
								// one. Account_id is sent encrypted, and the reply is decrypted
								// and parsed. The first entry of data.avatars supplies the URL and
								// time, and only when code is 1.
								if (dev.TransferFrom == AirTransferFrom.Nearby && dev.AvatarUrl.IsEmpty())
								{
									var accountId = dev.AccountId;
									if (accountId.IsNotEmpty())
									{
										var json = new Newtonsoft.Json.Linq.JObject();
										json.Add("account_id", accountId);

										var param = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
										var result = WebHelper.Share.GetString(string.Format(AirSetting.UrlGetAvatar, param));
										if (result.NoError)
										{
											var rinfo = JsonParser.ParseString(AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_New_Key));
											if (rinfo != null && rinfo.GetInt("code") == 1)
											{
												var jdata = rinfo.GetObject("data");
												if (jdata != null && jdata.ContainsKey("avatars"))
												{
													var avatars = jdata["avatars"] as JsonArray;
													if (avatars != null && avatars.Count > 0)
													{
														var jai = avatars[0] as JsonObject;
														dev.AvatarUrl = jai.GetString("avatar_url");
														dev.AvatarTime = jai.GetLong("avatar_time");
													}
												}
											}
										}
									}
								}

								// The download happens only when a URL is known, the avatar file
								// does not exist, and the file is not a valid image.
								if (dev.AvatarUrl.IsNotEmpty() && !File.Exists(dev.AvatarFile) && !dev.AvatarFile.IsValidImageFile())
								{
									// The current Unix milliseconds are appended as a query
									// string, so each download requests a distinct URL.
									var unixTime = DateTimeHelper.CurrentUnixMilliseconds.ToString();
									var downUrl = dev.AvatarUrl + "?" + unixTime;
									WebHelper.Share.DownloadFileForSync(downUrl, dev.AvatarFile);

									// callBack runs on this worker thread and only after a
									// download, not when the file was already present.
									callBack?.Invoke(dev, EventArgs.Empty);
								}

								if (imageView != null)
								{
									// View changes are posted to the main thread. The image is set
									// only when the file is a valid image. An ActionView gets it
									// through its Image property, and any other view is cast to
									// NSImageView.
									imageView.BeginInvokeOnMainThread(() =>
								 	{
										if (dev.AvatarFile.IsValidImageFile())
										{
											if (imageView.IsEqualOrSubclassOf<ActionView>())
												((ActionView)imageView).Image = dev.AvatarFile.ToImage().GetRoundImage(40f, ThemeColor.LightGray, dev.DisConnected);
											else
												((NSImageView)imageView).Image = dev.AvatarFile.ToImage().GetRoundImage(40f, ThemeColor.LightGray, dev.DisConnected);
										}
								 	});
								}
							}
							catch (ThreadAbortException ) { }
							catch (Exception e) { Log.Warning(e); }
						};
						// The work is registered under the thread key, which is the same key the
						// IsAlive check above tests.
						ThreadManager.Shares.Add(threadKey, true, thread);
					}
				}
			}
			catch (Exception e) { Log.Warning(e); }
		}

		/// <summary>
		/// 设置文本框行截断方式
		/// </summary>
		public static void SetTextViewLineBreakMode(NSTextView textView, NSLineBreakMode lineBreak)
		{
			// Applies to the characters the text storage holds now. A mutable copy is used so the
			// shared default paragraph style is left unchanged.
			var attri = textView.TextStorage;
			var paragraphStyle = NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle;
			paragraphStyle.LineBreakMode = lineBreak;
			attri.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, new NSRange(0, attri.Length));
		}

		/// <summary>
		/// 设置文本框链接样式
		/// </summary>
		public static void SetTextViewLinkStyle(NSTextView textView, EventHandler customLinkAction)
		{
			// A new TBTextViewDelegate is made on each call. The text is cleared, the handler is
			// attached when given, and then the font, colours and link colour are set.
			var xDelegate = new TBTextViewDelegate(textView, false);

			textView.Value = "";
			if (customLinkAction != null)
			{
				xDelegate.CustomLinkAction -= customLinkAction;
				xDelegate.CustomLinkAction += customLinkAction;

			}
			textView.Font = ThemeFont.SystemFontRegular;
			textView.TextColor = ThemeColor.GrayTextColor;
			textView.BackgroundColor = ThemeColor.BackgroundColor;
			textView.SetLinkTextForeColor(ThemeColor.LinkUrlColor);

			//设置行距
			var paragraphStyle = NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle;
			var lineSpacing = 0f;
			// Line spacing 0, with minimum and maximum line height both 25, gives every line a
			// fixed 25-point height. Each line is also centred.
			paragraphStyle.LineSpacing = lineSpacing;//换行间隔
			paragraphStyle.MinimumLineHeight = 25;//最小行高
			paragraphStyle.MaximumLineHeight = 25;//最大行高
			paragraphStyle.Alignment = NSTextAlignment.Center;//水平居中

			// Set as DefaultParagraphStyle, so it applies to text entered into the view from now
			// on.
			textView.DefaultParagraphStyle = paragraphStyle;
		}
	}
}
