/*
 * A dialog for entering many numbers at once, one per line. The text view is prefilled with gray
 * localized instructions and a dashed separator. On Ok, every line is filtered, trimmed,
 * de-duplicated and checked against a pattern, and the accepted items go to Action with code 1
 * after the window closes. Close reports code 0 with a null list. If no line is accepted, the
 * window stays open with a message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using Serilog;

namespace GarroVik
{
	public partial class DialInputController : NSWindowController
	{
        /// <summary>
        /// Called after the window has closed: (1, non-empty list) from Ok, or (0, null) from
        /// Close.
        /// </summary>
        public Action<int, List<DialNumberItem>> Action;

		public DialInputController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public DialInputController (NSCoder coder) : base (coder)
		{
		}        

		public DialInputController () : base ("DialInput")
		{
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            using (new NSAutoreleasePool())
            {
                initControls();
            }
        }

        public new DialInput Window
        {
            get
            {
                return (DialInput)base.Window;
            }
        }

        public override void ShowWindow(NSObject sender)
        {
            base.ShowWindow(sender);
            this.ToCenter(AppDelegate.Share.MC?.Window);
        }

        private void initControls()
        {
            this.Window.SetTitleView(viewMain, true); //title true
            this.Window.ReleasedWhenClosed = true;
            this.Window.HideStandardButtons();
            this.Window.MovableByWindowBackground = true;

            this.lblStatus.TextColor = ThemeColor.Warn;

            this.lblTitle.StringValue = "Common_dialpad_bulk".LocalString();
            this.btnOk.Activated += btnOk_Activated;
            this.btnClose.Activated += btnClose_Activated;

            var viewWhite = viewContent.ToObject<WhiteView>();
            viewWhite.DrawOuterBorder = true;
            viewWhite.LineColor = ThemeColor.LineColor;

            txtNumbers.Font = ThemeFont.SystemFontOfSize(13);
            txtNumbers.TextColor = ThemeColor.BlackTextColor;

            // The instructions are real text in the editor and are grayed over their whole length.
            // The dashed line contains "--", so the parser drops it; the instruction line is kept
            // only if it passes the same checks.
            txtNumbers.Value = "Common_dialpad_bulk_content2".LocalString() + "\n---------------------------------------------------------------------------------\n";
            txtNumbers.TextStorage.AddAttribute(
                                NSAttributedString.ForegroundColorAttributeName,
                                ThemeColor.GrayTextColor,
                                new NSRange(0, (nint)txtNumbers.Value.Length));

            txtNumbers.ToObject<tbPlaceHolderTextView>().DidTextChange += (sender, e) => {
                if (!this.lblStatus.Hidden)
                    this.lblStatus.Hidden = true;
            };

            setbtnOk();

            Window.MakeFirstResponder(this.txtNumbers);
        }

        /// <summary>
        /// Spans the status label from the content box's left edge to Ok's left edge and centers it
        /// on Ok; an empty string hides it.
        /// </summary>
        private void setlblStatus(string status)
        {
            lblStatus.StringValue = status;
            lblStatus.SizeToFit();
            var x = viewContent.Frame.Left;
            var width = btnOk.Frame.Left - x;

            lblStatus.Frame = new CGRect(x, btnOk.Frame.Y + (btnOk.Frame.Height - lblStatus.Frame.Height) / 2, width, lblStatus.Frame.Height).ToInt();
            lblStatus.Hidden = status.IsEmpty();
        }

        private void setbtnOk()
        {

            var btn = btnOk.ToObject<tbButton>();

            btn.ButtonName = "btnCall";
            btn.SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.DarkGray,
                   true, ResourcesHelper.GetImage("Button_Normal_Green.png"),
                   ResourcesHelper.GetImage("Button_Normal_Green.png"),
                   ResourcesHelper.GetImage("Button_Alternate_Green.png"));

            btn.Title = "Common_OK".LocalString();
            btn.AllowsImageDarker = false;
            btn.AllowHandCursor = true;

            var winRect = btn.Superview.Frame;
            var btnHeight = (nfloat)28.0;
            btn.SizeToFit();

            // The button is its title width plus 20, but at least 80, right-aligned 24 points in
            // from its superview: a 45-wide title gives 80, a 70-wide one gives 90.
            nfloat btnWidth = btn.AttributedTitle.Size.Width + 20;

            if (btnWidth < 80)
                btnWidth = 80;

            btn.Frame = new CGRect(winRect.Width - btnWidth - 24, 14, btnWidth, btnHeight).ToInt();
        }

        private void btnClose_Activated(object sender, EventArgs e)
        {
            closeWindow(0, null);
        }

        private void btnOk_Activated(object sender, EventArgs e)
        {
            string input = txtNumbers.Value;

            List<DialNumberItem> numberItems = new List<DialNumberItem>();

            // Splitting on both '\n' and '\r' turns "a\r\nb" into "a", "", "b". Empty pieces are
            // skipped but still advance index, so Index is the position in the split array: here b
            // gets 2.
            string[] strs = input.Split(new char[] { '\n', '\r' });
            int index = 0;

            // A trimmed line matches only if it is made of digits, spaces and dialing punctuation
            // such as # * + - ( ) and comma; any letter rejects it.
            Regex rex = new Regex(@"^[\ \#\-\(\)\*\+\,[0-9]*[\ \#\-\*\+\(\)\,]*$");

            foreach (string str in strs)
            {
                // Lines containing "##" or "--" anywhere are skipped before trimming, which
                // removes the separator line.
                if (str.IsNotEmpty() && str.IndexOf("##", StringComparison.OrdinalIgnoreCase) < 0 && str.IndexOf("--", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    String number = str.Trim();
                    // Duplicates are checked with the Compare extension against numbers already
                    // accepted, so the first occurrence wins.
                    if (!numberItems.Any(aa => aa.Number.Compare(number)))
                    {
                        if(rex.IsMatch(number))
                        {
                            DialNumberItem numberItem = new DialNumberItem(number)
                            {
                                State = CallStateEnum.None,
                                Index = index
                            };

                            numberItems.Add(numberItem);
                        }                        
                    }
                }

                index++;
            }

            // No accepted line means the window stays open with a message instead of invoking
            // Action.
            if (numberItems.Count == 0)
            {
                setlblStatus("Common_dialpad_nonephone".LocalString());
                return;
            }

            closeWindow(1, numberItems);
        }

        /// <summary>
        /// The sheet ends and the window closes before Action runs, so the caller sees the window
        /// gone.
        /// </summary>
        private void closeWindow(int code, List<DialNumberItem> value)
        {
            AppDelegate.Share.EndSheet(Window);
            Window.Close();
            Action?.Invoke(code, value);
        }
    }
}
