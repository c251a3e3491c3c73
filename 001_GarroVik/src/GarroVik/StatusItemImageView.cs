/*
 * Status bar image view that switches between a highlighted and a normal state. Each change of
 * state swaps the image between AlternateImage and NormalImage, tells the shared
 * MenubarPanelController, and redraws the status item background. Clicks outside sheet mode toggle
 * the state, unless the AirSocket is invalid or over its device limit. A drag entering the view
 * turns highlighting on. The controller is created on demand and stored on the AppDelegate, so
 * every access shares one instance.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class StatusItemImageView : NSImageView
    {
        NSStatusItem _statusItem;

        bool _isHighlighted;

        public bool IsDispose { get; set; }

        public NSImage NormalImage { get; set; }
        public NSImage AlternateImage { get; set; }
        /// <summary>
        /// Only the two-argument constructor sets this; the parameterless one leaves it null.
        /// </summary>
        AirSocket _airSocket;

        /// <summary>
        /// Creates the controller on first access, passing this view and the socket, and stores it
        /// on the AppDelegate so later reads return the same object.
        /// </summary>
        private MenubarPanelController MenubarPanelController
        {
            get
            {
                MenubarPanelController controller = (NSApplication.SharedApplication.Delegate as AppDelegate).MenubarPanelController;
                if (controller == null)
                {
                    controller = new MenubarPanelController(this, _airSocket);
                    (NSApplication.SharedApplication.Delegate as AppDelegate).MenubarPanelController = controller;
                }
                return controller;
            }
        }

        public StatusItemImageView()
        {
           
        }

        /// <summary>
        /// Closed and cleared on the next click that is not in sheet mode.
        /// </summary>
        public ShowLoginController ShowLoginWindow;
        public StatusItemImageView(NSStatusItem statusItem, AirSocket socket)
        {
            _airSocket = socket;
            _statusItem = statusItem;
            // This also creates the shared controller if none exists yet, then points it at this
            // view.
            MenubarPanelController.StatusItemView = this;
        }

        public NSStatusItem StatusItem
        {                                       
            get { return _statusItem;}
            set { _statusItem = null;}
        }

        /// <summary>
        /// Converts the frame to screen coordinates through the window and keeps the original size
        /// with the converted origin. Needs the view to be in a window.
        /// </summary>
        public CGRect GlobalRect
        {
            get
            {
                CGRect winowRect = this.Frame;
                var statusBarPoint = this.Window.ConvertRectToScreen(winowRect).Location;
                winowRect.X = statusBarPoint.X;
                winowRect.Y = statusBarPoint.Y;                
                return winowRect;
            }
        }

        /// <summary>
        /// Gives the frame of the window's screen, or of the first screen when the window reports
        /// none.
        /// </summary>
        public CGRect StatusViewRectOfScreen
        {
            get{
                
                if (this.Window.Screen != null)
                {
                    return this.Window.Screen.Frame;
                }
                else
                {              
                    return NSScreen.Screens[0].Frame;
                }
            }
        }

        public override NSDragOperation DraggingEntered (NSDraggingInfo sender)
        {
            // The setter already calls SetHasActivePanel with false, so a drag that turns
            // highlighting on sends two calls, false and then true.
            if (!_isHighlighted) {
                IsHighlighted = true;
                MenubarPanelController.SetHasActivePanel (IsHighlighted,true);
            }
            return base.DraggingEntered (sender);
        }

        public override void MouseDown (NSEvent theEvent)
        {
            try
            {
                if (!MenubarPanelController.IsSheetMode)
                {
                    if (ShowLoginWindow != null)
                    {
                        ShowLoginWindow.Close();
                        ShowLoginWindow = null;
                    }
                    // An invalid socket or too many devices means the click is ignored and the
                    // state is left as it is.
                    if (_airSocket.Invalid())
                    {
                        return;
                    }
                    if (_airSocket.IsGreaterthanMaxDeviceCount)
                    {
                        return;
                    }
                    IsHighlighted = !IsHighlighted;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "StatusItemView.MouseDown");
            }
        }

        void statusItemMenuClick(object sender, EventArgs e)
        {
            // Expects the sender to be a tbNSMenuItem; the menu key chooses between switching
            // account and exiting.
            var key = (sender as tbNSMenuItem).MenuKey;

            switch (key)
            {
                case "changeaccount":
                    AirSocket.Shares.OnCallbackForSwitchAccount();
                    break;
                case "exit":
                    if (_airSocket != null)
                    {
                        // Sends the unbind with the device ID and both user tokens before the app
                        // exits.
                        _airSocket.SendUnbindPC(_airSocket.DeviceID, _airSocket.User.SessionToken, _airSocket.User.JToken);
                    }
                    AppDelegate.Share.ExitApp();
                    break;
                default:
                    break;
            }
        }

        NSMutableDictionary getNotifyTextAttrible(NSColor textColor, NSFont font)
        {
            NSMutableDictionary dict = new NSMutableDictionary();
            // Centre-aligned paragraph style, combined with the given colour and font into one
            // attribute dictionary.
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center };

            dict.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
            dict.SetValueForKey(font, NSAttributedString.FontAttributeName);
            dict.SetValueForKey(paragraphStyle, NSAttributedString.ParagraphStyleAttributeName);

            return dict;
        }

        public bool IsHighlighted {
            get {
                return _isHighlighted;
            }
            set {
                // Only a real change does anything, so setting the same value twice does not call
                // the controller or redraw again.
                if (_isHighlighted != value) {
                    _isHighlighted = value;
                    MenubarPanelController.SetHasActivePanel (_isHighlighted,false);
                    if (value){
                        Image = AlternateImage;
                    }
                    else{
                        Image = NormalImage;
                    }

                    if (_statusItem != null)
                    {
                        _statusItem.DrawStatusBarBackground(this.Bounds, value);
                    }
                }

            }
        }

        /// <summary>
        /// Only written through HasDisturb; there is no getter.
        /// </summary>
        bool _hasDisturb;

        public bool HasDisturb
        {
            set
            {
                _hasDisturb = value;
            }
        }

        public void setHighlighted (bool flag)
        {
            IsHighlighted = flag;
        }
    }
}
