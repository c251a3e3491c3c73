/*
 * A rename sheet. Rename is the window class, and RenameController fills it from the "Rename" nib,
 * validates the typed name and reports through ClickAction before closing the window and ending
 * the sheet. initControls preselects the base name, widens the text field and window to fit a long
 * name within a limit set by the main window, and picks an icon from the extension. It also
 * centres the icon on the field and sizes and aligns the buttons to their localized titles.
 */
using System;
using System.IO;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    #region Rename
    [Register("Rename")]
    public class Rename : tbNSWindow
    {
        #region Constructors

        // Called when created from unmanaged code		
        public Rename(IntPtr handle) : base(handle)
        {
            
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public Rename(NSCoder coder) : base(coder)
        {            
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

    }
    #endregion

    #region RenameController
    [Register("RenameController")]
    public class RenameController : NSWindowController
    {
        /// <summary>
        /// Receives 1 and the validated name on OK, or 0 and an empty string on Cancel; it is
        /// invoked before the window closes.
        /// </summary>
        public Action<nint,string> ClickAction;
        bool _isFile;
        string _fileName = "";

        #region Constructors
        // Called when created from unmanaged code		
        public RenameController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public RenameController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the "Rename" nib; the other constructors leave _fileName empty and _isFile false.
        /// </summary>
        public RenameController(Action<nint,string> action ,string fileName,bool isFile) : base("Rename")
        {
            ClickAction = action;
            _fileName = fileName;
            _isFile = isFile;
        }
        #endregion

        void initControls()
        {
            try
            {
                //key button
                Window.DefaultButtonCell = btnOk.Cell;
                lblTip.TextColor = ThemeColor.GrayTextColor;
                txtNewname.StringValue = _fileName;

                //文件的话选中文件名 不包括扩展名
                if (_isFile)
                {
                    // Preselects only the base name. For "photo.jpg", LastIndexOf gives 5 and
                    // range (0,5) selects "photo". With no dot, the whole text stays selected from
                    // SelectText.
                    int extensionIndex = _fileName.LastIndexOf('.');
                    txtNewname.SelectText(txtNewname);
                    if (txtNewname.CurrentEditor != null && extensionIndex != -1)
                    {
                        txtNewname.CurrentEditor.SelectedRange = new NSRange(0, extensionIndex);
                    }
                }

                //origin window
                var frame = Window.Frame;
                var originFrame = txtNewname.Frame;
                // Right margin between field and window edge, kept so the field width can be
                // recomputed if the window is capped.
                var right =  frame.Width - originFrame.Left - originFrame.Width;

                //change min width
                txtNewname.SizeToFit();
                if (txtNewname.Frame.Width < originFrame.Width)
                {
                    txtNewname.SetFrameSize(originFrame.Size);
                }
                else
                {
                    // The window grows by as much as the field grew and is recentred horizontally
                    // on its screen (or the main screen), keeping its top. Example: window 400,
                    // field 250 growing to 400 gives width 550.
                    var tw = frame.Width + txtNewname.Frame.Width - originFrame.Width;
                    var x = ((Window.Screen ?? NSScreen.MainScreen).Frame.Width - tw) / 2;
                    var y = frame.Top;

                    //已设续宽度不超过正面宽度
                    if (AppDelegate.Share.MCController != null &&
                        tw > AppDelegate.Share.MCController.Window.Frame.Width-300) {
                        tw = AppDelegate.Share.MCController.Window.Frame.Width - 300;
                        CGSize value = new CGSize(tw - originFrame.Left -right, originFrame.Height);
                        txtNewname.SetFrameSize(value);
                    }
                    Window.SetFrame(new CGRect(x, y, tw, frame.Height), true);
                }

                btnOk.Activated += btnOk_Activated;
                btnCancel.Activated += btnCancel_Activated;

                lblTitle.StringValue = "File_Rename_MenuItem_Title".LocalString();
                btnOk.Title = "Common_OK".LocalString();
                btnCancel.Title = "Common_Cancel".LocalString();

                NSImage image = null;
                if (_isFile)
                {
                    // Files get the icon for their lowercased extension, then the icon for ".rc".
                    // Folders, or files where both lookups fail, get the folder icon.
                    var key = Path.GetExtension(_fileName).ToLower();
                    if (key.IsNotEmpty())
                    {
                        image = NSWorkspace.SharedWorkspace.IconForFileType(key);

                    }
                    if (image == null)
                    {
                        image = NSWorkspace.SharedWorkspace.IconForFileType(".rc");
                    }
                }
                if (image == null)
                {
                    image = NSImage.ImageNamed(NSImageName.Folder);
                }

                if (image != null)
                {
                    imgIcon.Image = image;
                }

                var tx = imgIcon.Frame;
                var bx = txtNewname.Frame;
                // Vertically centres the icon on the text field by offsetting it by half the
                // height difference.
                var delta = (tx.Height - bx.Height)/2;
                imgIcon.SetFrameOrigin(new CGPoint(imgIcon.Frame.Left, txtNewname.Frame.Top - delta).ToInt());

                var windowFrame = Window.Frame;
                var btnOkFrame = btnOk.Frame;
                var txrFrameRight = txtNewname.Frame.Left + txtNewname.Frame.Width;

                // OK fits its localized title but never shrinks below its nib width. Its right
                // edge is placed 4 points past the field's right edge.
                btnOk.SizeToFit();
                if (btnOk.Frame.Width < btnOkFrame.Width)
                {
                    btnOk.SetFrameSize(btnOkFrame.Size);
                }
                btnOk.SetFrameOrigin(new CGPoint(txrFrameRight - btnOk.Frame.Width + 4, btnOkFrame.Top).ToInt());

                // btnOkFrame now holds Cancel's original frame. Cancel is sized the same way and
                // placed so its right edge is 4 points past OK's left edge.
                btnOkFrame = btnCancel.Frame;
                btnCancel.SizeToFit();
                if (btnCancel.Frame.Width < btnOkFrame.Width)
                {
                    btnCancel.SetFrameSize(btnOkFrame.Size);
                }
                btnCancel.SetFrameOrigin(new CGPoint(btnOk.Frame.Left - btnCancel.Frame.Width + 4, btnOkFrame.Top).ToInt());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RenameController.initControls");
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initControls();
        }

        /// <summary>
        /// Checks run in order: empty, unchanged from the old name, illegal character, longer than
        /// 50. The first failure shows a tip and keeps the sheet open.
        /// </summary>
        void btnOk_Activated(object sender, EventArgs e)
        {
            string strName = txtNewname.StringValue;
            if (strName.IsEmpty())
            {
                showTip("File_Rename_IsEmpty_Tip".LocalString());
                return;
            }
            if (strName.Compare(_fileName))
            {
                showTip("File_Rename_NotChange_Tip".LocalString());
                return;
            }
            // Matches any of backslash, slash, colon, asterisk, question mark, double quote, angle
            // brackets, comma, pipe and ampersand.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[\\\\/:*?\"<>,|&]+");
            if (r.IsMatch(strName))
            {                
                showTip(string.Format("File_Rename_IllegalCharacter_Tip".LocalString(), "\\/:*?\"<>,|&"));
                return;
            }
            if (strName.Length > 50)
            {
                showTip("File_Rename_Illegal_Length_Tip".LocalString());
                return;
            }

            onClickAction(1, txtNewname.StringValue);
        }

        /// <summary>
        /// Measures the tip at the label width minus 5, up to 33 points tall, and grows the window
        /// by any overflow; it never shrinks. Example: label 20 tall and text 32 tall gives delta
        /// -12, so the window gains 12.
        /// </summary>
        void showTip(string tip) {
            imgTip.Hidden = false;
            lblTip.Hidden = false;
            lblTip.StringValue = tip;
            var tipRect = lblTip.Frame;            
            var controllerRect = Window.Frame;
            var fitTipRect = lblTip.AttributedStringValue.BoundingRectWithSize(new CGSize(tipRect.Width - 5, 33), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine);
            var delta = tipRect.Height - fitTipRect.Height;
            if (delta < 0) {
                Window.SetFrame(new CGRect(controllerRect.Location, new CGSize(controllerRect.Width, controllerRect.Height - delta)), true);                
            }
            
        }

        void btnCancel_Activated(object sender, EventArgs e)
        {
            onClickAction(0,"");
        }

        /// <summary>
        /// The callback runs first, then the window is hidden, closed with ReleasedWhenClosed set,
        /// and its sheet ended through AppDelegate.
        /// </summary>
        void onClickAction(nint code, string newName) {
            if (ClickAction != null)
            {
                ClickAction(code, newName);
            }

            Window.ReleasedWhenClosed = true;
            Window.OrderOut(null);
            Window.Close();
            AppDelegate.Share.EndSheet(Window);
        }

        /// <summary>
        /// Typed access to the window; the cast throws if the nib's window is not a Rename.
        /// </summary>
        new public Rename Window
        {
            get { return (Rename)base.Window; }
        }

        [Outlet]
        NSButton btnCancel { get; set; }

        [Outlet]
        NSButton btnOk { get; set; }

        [Outlet]
        NSImageView imgIcon { get; set; }

        [Outlet]
        NSImageView imgTip { get; set; }

        [Outlet]
        NSTextField lblTip { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSTextField txtNewname { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnCancel != null)
            {
                btnCancel.Dispose();
                btnCancel = null;
            }

            if (btnOk != null)
            {
                btnOk.Dispose();
                btnOk = null;
            }

            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }

            if (imgTip != null)
            {
                imgTip.Dispose();
                imgTip = null;
            }

            if (lblTip != null)
            {
                lblTip.Dispose();
                lblTip = null;
            }

            if (txtNewname != null)
            {
                txtNewname.Dispose();
                txtNewname = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
        }
    }
    #endregion
}
