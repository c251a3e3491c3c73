using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// An alert shown as a window sheet (AirSocket.ShowAlert queues it like AirAlert) for alerts
    /// whose buttons need a custom look. Its buttons carry AirAlert's codes: default, alternate and
    /// other, each only when its title is not empty. Configuration may hand back the button to use
    /// for a code (null keeps a plain push button); a click passes the code to Action and ends the
    /// sheet.
    /// </summary>
    [Register("AlertController")]
    public class AlertController : NSWindowController
    {
        public delegate NSButton ConfigurationHandler(nint code, string title);

        public Action<nint> Action;
        public ConfigurationHandler Configuration;

        readonly string _title;
        readonly string _message;
        readonly string _iconName;
        readonly Dictionary<int, string> _buttons = new Dictionary<int, string>();

        public AlertController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AlertController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the "Alert" nib, whose window is an Alert. iconName names the picture beside the
        /// message; without one the nib's picture stays.
        /// </summary>
        public AlertController(string title, string defaultButton, string alternateButton, string otherButton, string message, string iconName = null) : base("Alert")
        {
            _title = title;
            _message = message;
            _iconName = iconName;
            _buttons[AirAlert.DefaultButton] = defaultButton;
            _buttons[AirAlert.AlternateButton] = alternateButton;
            _buttons[AirAlert.OtherButton] = otherButton;
        }

        public new Alert Window
        {
            get { return (Alert)base.Window; }
        }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSTextField lblMessage { get; set; }

        [Outlet]
        NSImageView imgIcon { get; set; }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            lblTitle.StringValue = _title ?? "";
            lblMessage.StringValue = _message ?? "";
            if (_iconName.IsNotEmpty())
                imgIcon.Image = ResourcesHelper.GetImage(_iconName);

            // Laid out right to left from the window's right edge, default button rightmost.
            nfloat right = Window.ContentView.Frame.Width - 20;
            foreach (var pair in _buttons)
            {
                if (pair.Value.IsEmpty())
                    continue;

                nint code = pair.Key;
                NSButton button = Configuration?.Invoke(code, pair.Value);
                if (button == null)
                {
                    button = new NSButton { Title = pair.Value };
                    button.SizeToFit();
                }
                if (code == AirAlert.DefaultButton)
                    Window.DefaultButtonCell = button.Cell;

                button.Activated += (sender, e) => onClickAction(code);
                button.SetFrameOrigin(new CGPoint(right - button.Frame.Width, 16));
                right -= button.Frame.Width + 10;
                Window.ContentView.AddSubview(button);
            }
        }

        void onClickAction(nint code)
        {
            Action?.Invoke(code);
            // Hidden, closed and then its sheet ended, as the other sheet windows do.
            Window.ReleasedWhenClosed = true;
            Window.OrderOut(null);
            Window.Close();
            AppDelegate.Share.EndSheet(Window);
        }
    }
}
