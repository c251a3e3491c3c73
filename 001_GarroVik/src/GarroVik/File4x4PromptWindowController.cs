/*
 * Runs the small prompt window loaded from the "File4x4PromptWindow" nib. When the nib wakes, it
 * wires the OK button and the checkbox, fills in the localized texts and resizes the prompt label
 * and the window to fit the prompt text, then sets the warning icon. The checkbox writes a
 * per-device value through AirConfig.Share, keyed by the device id given to the string
 * constructor, and it is hidden when showOption is false. The handle and coder constructors leave
 * both fields at their defaults: an empty device id, with the option shown.
 */
using System;

using AppKit;
using Foundation;
using ImageKit;

namespace GarroVik
{
    [Register("File4x4PromptWindowController")]
    public class File4x4PromptWindowController : NSWindowController
    {
        /// <summary>
        /// Key passed to AirConfig.Share.SetFileManager4x4Guid when the checkbox changes; only the
        /// string constructor sets it.
        /// </summary>
        private string _deviceId = "";
        private bool _showOption = true;
        #region Constructors
        // Called when created from unmanaged code
        public File4x4PromptWindowController(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public File4x4PromptWindowController(NSCoder coder) : base(coder)
        {
        }
        // Called when created with a string identifier for the NIB
        public File4x4PromptWindowController(string deviceId, bool showOption) : base("File4x4PromptWindow")
        {
            this._deviceId = deviceId;
            _showOption = showOption;
        }

        #endregion

        /// <summary>
        /// initControls runs before initControlsTitle because it sets the prompt font, and
        /// initControlsTitle measures the prompt text with that font; swapping them would size the
        /// label for the nib's original font.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initControls();
            initControlsTitle();
            initControlsImage();
        }
        private void initControlsTitle()
        {
            btnOk.Title = "Common_OK".LocalString();
            chkDontShow.Title = "Autohrize_Not_ShowDialod".LocalString();
            lblTitle.StringValue = "File_4x4_Ex_SD_Authorize_Title".LocalString();
            lblPrompt.StringValue = "File_4x4_Ex_SD_Authorize_Prompt".LocalString();
            // The text is measured at the label width minus 5, capped at 200 points high; the
            // difference from the current height is removed from both window and label. Example: a
            // 120-point label whose text needs 80 points gives newHeight 40, so the window and the
            // label each shrink by 40; a text needing 150 points gives -30, so both grow by 30.
            var oldFrame = lblPrompt.Frame;
            var maxHeight = (nfloat)200;
            var newSiz = lblPrompt.AttributedStringValue.BoundingRectWithSize(new CoreGraphics.CGSize(oldFrame.Width - 5, maxHeight), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine);
            var newHeight = oldFrame.Height - newSiz.Height;
            // The new window frame also has its origin at (0, 0).
            Window.SetFrame(new CoreGraphics.CGRect(0, 0, Window.Frame.Width, Window.Frame.Height - newHeight), true);
            // The label keeps its origin and width; only its height changes, by the same amount as
            // the window.
            lblPrompt.Frame = new CoreGraphics.CGRect(oldFrame.Left, oldFrame.Top, oldFrame.Width, oldFrame.Height - newHeight);
            lblPrompt.Selectable = true;
        }
        private void initControls()
        {
            lblPrompt.TextColor = ThemeColor.BlackTextColor;
            lblPrompt.Font = ThemeFont.SystemFontOfSizeThin(12);
            // OK only closes the window; the checkbox has already saved its value when it was
            // toggled.
            btnOk.Activated += (sender, e) =>
            {
                this.Window.Close();
            };
            chkDontShow.Activated += (sender, e) =>
            {
                // Stores "1" for this device while the box is ticked and clears it when unticked.
                AirConfig.Share.SetFileManager4x4Guid(this._deviceId, chkDontShow.State == NSCellStateValue.On ? "1" : "");
            };
            // When hidden, the checkbox handler stays attached but cannot be triggered by the
            // user, so nothing is written for the device.
            chkDontShow.Hidden = !_showOption;
        }
        private void initControlsImage()
        {
            imgIcon.Image = NSImage_Extension.LocalImage("warn.png");
        }

        /// <summary>
        /// Hides the base Window with a typed view; it throws InvalidCastException if the nib's
        /// window is not a File4x4PromptWindow.
        /// </summary>
        public new File4x4PromptWindow Window
        {
            get { return (File4x4PromptWindow)base.Window; }
        }

        [Outlet]
        private NSButton btnOk { get; set; }

        [Outlet]
        private NSButton chkDontShow { get; set; }

        [Outlet]
        private NSImageView imgIcon { get; set; }

        [Outlet]
        private NSTextField lblPrompt { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        /// <summary>
        /// Each outlet is disposed and set to null behind a null check, so calling this again does
        /// not dispose anything twice.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (lblPrompt != null)
            {
                lblPrompt.Dispose();
                lblPrompt = null;
            }
            if (chkDontShow != null)
            {
                chkDontShow.Dispose();
                chkDontShow = null;
            }
            if (btnOk != null)
            {
                btnOk.Dispose();
                btnOk = null;
            }
        }
    }
}
