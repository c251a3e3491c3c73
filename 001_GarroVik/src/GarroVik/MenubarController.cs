using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The app's menu-bar item. Its icon view (StatusItemImageView) opens and closes the menu-bar
    /// panel (MenubarPanelController) on a click or a file drag.
    /// </summary>
    public partial class MenubarController : NSObject
    {
        private NSStatusItem _statusItem;

        public MenubarController()
        {
            var thickness = NSStatusBar.SystemStatusBar.Thickness;
            _statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(thickness);

            var view = new StatusItemImageView(_statusItem, AppDelegate.Share.AirSocket);
            view.Frame = new CGRect(0, 0, thickness, thickness);
            view.NormalImage = ResourcesHelper.GetImage("logo.png");
            view.AlternateImage = ResourcesHelper.GetImage("logo.png");
            view.Image = view.NormalImage;
            _statusItem.View = view;
            StatusItemView = view;
        }

        public StatusItemImageView StatusItemView { get; private set; }
    }
}
