/*
 * Image-only window button that draws one of three bitmaps centred in its bounds. Its style picks
 * the normal and hover images and the AppKit action selector: close, miniaturize, zoom or toggle
 * full screen. IsActivated and IsMouseEntered are set by the parent tbStandWindowButtonView, and
 * each change requests a redraw. On mouse entry the button also clears the hover state of the
 * title views in the application's other tbNSWindow windows.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register ("tbStandardWindowButton")]
    public class tbStandardWindowButton : NSButton
    {
        private StandWindowButtonEnum _buttonStyle;

        private NSImage _mouseEnterImage;
        private NSImage _mouseLeaveImage;
        private NSImage _nonActivateImage;

        private bool _IsActivated;
        private bool _IsMouseEntered;

        public bool IsMouseEntered {
            get {
                return _IsMouseEntered;
            }
            set {
                // Requests a redraw only when the value actually changes, so repeated assignments
                // from the parent view do not repaint; IsActivated below follows the same rule.
                if (_IsMouseEntered != value) {
                    _IsMouseEntered = value;
                    NeedsDisplay = true;
                }
            }
        }

        public bool IsActivated {
            get {
                return _IsActivated;
            }
            set {
                if (_IsActivated != value) {
                    _IsActivated = value;
                    NeedsDisplay = true;
                }
            }
        }

        public tbStandardWindowButton (StandWindowButtonEnum buttonStyle)
        {
            _buttonStyle = buttonStyle;
            switch (_buttonStyle) {
                case StandWindowButtonEnum.Close:
                    _mouseLeaveImage = NSImage_Extension.LocalImage ("close_button_nor.png");
                    _mouseEnterImage = NSImage_Extension.LocalImage ("close_button_sel.png");
                    // No Target is assigned, so AppKit sends this selector along the responder
                    // chain, which reaches the window. The other styles rely on the same routing.
                    Action = new ObjCRuntime.Selector ("performClose:");
                    break;

                case StandWindowButtonEnum.Minimize:
                    _mouseLeaveImage = NSImage_Extension.LocalImage ("mini_button_nor.png");
                    _mouseEnterImage = NSImage_Extension.LocalImage ("mini_button_sel.png");
                    Action = new ObjCRuntime.Selector ("performMiniaturize:");

                    break;

                case StandWindowButtonEnum.Zoom:
                    _mouseLeaveImage = NSImage_Extension.LocalImage ("zoom_button_nor.png");
                    _mouseEnterImage = NSImage_Extension.LocalImage ("zoom_button_sel.png");
                    Action = new ObjCRuntime.Selector ("performZoom:");

                    break;

                case StandWindowButtonEnum.FullScreen:
                    // Full screen shares the zoom button's normal image and differs only in its
                    // hover image and selector.
                    _mouseLeaveImage = NSImage_Extension.LocalImage ("zoom_button_nor.png");
                    _mouseEnterImage = NSImage_Extension.LocalImage ("fullscreen_button.png");
                    Action = new ObjCRuntime.Selector ("toggleFullScreen:");

                    break;
            }

            // Every style uses the same inactive image, so inactive buttons look alike until they
            // are hovered.
            _nonActivateImage = NSImage_Extension.LocalImage ("button_nonactive.png");
        }

        public tbStandardWindowButton (IntPtr handle) : base (handle)
        {
        }

        public override void DrawRect (CGRect dirtyRect)
        {
            NSImage showImage = null;

            // Hover takes precedence over activation: a hovered button shows its hover image even
            // in an inactive app. Otherwise an active button shows its normal image and an
            // inactive one the shared inactive image.
            if (IsActivated) {
                if (IsMouseEntered) {
                    showImage = _mouseEnterImage;
                } else {
                    showImage = _mouseLeaveImage;
                }
            } else {
                if (IsMouseEntered) {
                    showImage = _mouseEnterImage;
                } else {
                    showImage = _nonActivateImage;
                }
            }

            //---- ok, now draw the image right in the middle
            CGRect targetRect = Bounds;
            CGSize imageSize = showImage.Size;

            //---- source rectangle: completely of image
            CGRect srcRect = new CGRect (CGPoint.Empty, imageSize);

            //---- target rectangle: in middle of this view
            var imgRect = new CGRect ((targetRect.Width - imageSize.Width) / 2, (targetRect.Height - imageSize.Height) / 2,
                              imageSize.Width, imageSize.Height);

            // The image is drawn at its own size and centred: a 10x10 image in 14x14 bounds lands
            // at origin (2, 2). A larger image overflows the bounds equally on both sides.
            showImage.Draw (imgRect, srcRect, NSCompositingOperation.SourceOver, 1.0f, true, new NSDictionary ());
        }

        public override void MouseEntered (NSEvent theEvent)
        {
            // The button does not set its own hover flag here; the parent view sets it from its
            // own tracking.
            onMouseEntered ();
            base.MouseEntered (theEvent);
        }

        // inorder to fix client side is not refresh case
        void onMouseEntered ()
        {
            try {
                // A button not yet placed in a window has nothing to compare against, so nothing
                // is cleared.
                if (Window == null) {
                    return;
                }

                foreach (var win in NSApplication.SharedApplication.Windows) {
                    // Only windows other than this button's own are touched, and only tbNSWindow
                    // instances whose title view is a tbStandWindowButtonView have their hover
                    // cleared.
                    if (!win.IsEqual (Window) && win.IsEqualOrSubclassOf<tbNSWindow>()) {
                        var tw = win.ToObject<tbNSWindow>();
                        if (tw.TitleView != null && tw.TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView>()) {
                            tw.TitleView.ToObject<tbStandWindowButtonView>().IsMouseEntered = false;
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning (ex, "MouseEntered");
            }
        }

        public override void UpdateTrackingAreas ()
        {
            base.UpdateTrackingAreas ();
            // Uses the same rebuild pattern as the parent view: clearing the cached area makes the
            // getter recreate it from the current Bounds.
            RemoveTrackingArea (TrackingArea);
            TrackingArea = null;
            AddTrackingArea (TrackingArea);
        }

        private NSTrackingArea _trackingArea;
        NSTrackingArea TrackingArea {
            get {
                if (_trackingArea == null) {
                    const NSTrackingAreaOptions options =
                        NSTrackingAreaOptions.MouseEnteredAndExited
                        | NSTrackingAreaOptions.MouseMoved
                        | NSTrackingAreaOptions.ActiveAlways
                        | NSTrackingAreaOptions.InVisibleRect;
                    _trackingArea = new NSTrackingArea (Bounds, options, this, null);
                }
                return _trackingArea;
            }
            set {
                _trackingArea = value;
            }
        }
    }
}
