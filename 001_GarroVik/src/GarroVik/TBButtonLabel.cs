/*
 * A text field that, once switched into custom mode, draws a display string followed by a
 * clickable button title and raises ButtonClick when a mouse press and its release both land on
 * that title. SetButtonText turns custom mode on, and assigning StringValue turns it off again and
 * resets the title and display color. DrawRect lays the two strings out and records the title's
 * rectangle in _buttonRect. MouseDown, MouseUp and the hand-cursor rect all read that field, so
 * they use whatever the last drawing pass with a title produced. Colors fall back lazily to
 * TextColor, and the attribute dictionaries built from them are cached until the four-argument
 * SetButtonText clears them.
 */
using System;
using System.Drawing;
using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("TBButtonLabel")]
    public class TBButtonLabel : NSTextField
    {

        #region --TBButtonLabel Property
        /// <summary>
        /// Set only when a press lands on the button title; MouseUp requires it, so a release over
        /// the title after a press elsewhere does not raise ButtonClick.
        /// </summary>
        bool _mouseDown = false;
        string _displayText = null;
        public string DisplayText
        {
            get
            {
                // A null backing value falls back to the field's current StringValue, which is
                // then cached, so later direct edits are not picked up.
                if (_displayText == null)
                {
                    _displayText = this.StringValue;
                }

                return _displayText;
            }
            set
            {
                _displayText = value;
            }
        }
        string _buttonTitle = null;
        public string ButtonTitle
        {
            get
            {
                // Never returns null: an empty title makes DrawRect skip the button and makes both
                // mouse handlers pass events to the base class.
                if (_buttonTitle == null)
                {
                    _buttonTitle = string.Empty;
                }
                return _buttonTitle;
            }
            set
            {
                _buttonTitle = value;
            }
        }

        public override string StringValue
        {
            get
            {
                return base.StringValue;
            }
            // Plain text assignment leaves custom mode; nulling the title and display color makes
            // their getters fall back to empty and to TextColor on the next read.
            set
            {
                base.StringValue = value;
                this.DisplayText = value;
                this.ButtonTitle = null;
                this.DisplayColor = null;
                this.isCustomMode = false;
            }
        }

        /// <summary>
        /// Button title rectangle in view coordinates, rewritten each time DrawRect draws a
        /// non-empty title; it stays all-zero until then.
        /// </summary>
        RectangleF _buttonRect;
        NSColor _displayColor;
        public NSColor DisplayColor
        {
            get
            {
                if (_displayColor == null)
                {
                    _displayColor = this.TextColor;
                }

                return _displayColor;
            }
            set { _displayColor = value; }
        }
        NSColor _buttonColor;
        public NSColor ButtonColor
        {
            get
            {
                if (_buttonColor == null)
                {
                    _buttonColor = this.TextColor;
                }

                return _buttonColor;
            }
            set { _buttonColor = value; }
        }
        /// <summary>
        /// When false, DrawRect defers entirely to the standard text field drawing.
        /// </summary>
        bool isCustomMode = false;
        public event EventHandler ButtonClick;
        #endregion

        #region --Init ~ ReleaseDesignerOutlets
        public TBButtonLabel(IntPtr handle) : base(handle) { }
        private void ReleaseDesignerOutlets() { }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The tracking area covers Bounds as they are when the nib is loaded and stays active
            // even when the window is not key.
            var area = new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            this.AddTrackingArea(area);
        }

        public void SetButtonText(string displaytext, string buttonTitle)
        {
            this.DisplayText = displaytext;
            this.ButtonTitle = buttonTitle;
            this.isCustomMode = true;
            // Re-registers the hand cursor, because the title text and therefore its rectangle may
            // have changed.
            this.RebindCursor();
        }
        public void SetButtonText(string displaytext, string buttonTitle, NSColor displayColor, NSColor buttonColor)
        {
            this.DisplayColor = displayColor;
            this.ButtonColor = buttonColor;
            // Clearing the cached dictionaries forces DisplayAttr and ButtonAttr to rebuild with
            // the new colors on the next draw.
            _displayAttr = null;
            _buttonAttr = null;
            SetButtonText(displaytext, buttonTitle);
        }

        #region --Draw
        NSMutableDictionary _displayAttr;
        public NSMutableDictionary DisplayAttr
        {
            get
            {
                if (_displayAttr == null)
                {
                    _displayAttr = getTextAttrible(DisplayColor);
                }
                return _displayAttr;
            }
        }
        NSMutableDictionary _buttonAttr;
        public NSMutableDictionary ButtonAttr
        {
            get
            {
                if (_buttonAttr == null)
                {
                    _buttonAttr = getTextAttrible(ButtonColor);
                }
                return _buttonAttr;
            }
        }
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    if (!isCustomMode)
                    {
                        base.DrawRect(dirtyRect);
                        return;
                    }

                    // Right edge of the drawn display text; it stays 0 when the display text is
                    // empty, so the button title then starts at x = 4.
                    float lastLeft = 0;
                    var bounds = this.Bounds;
                    #region Set Display Text
                    if (!string.IsNullOrEmpty(DisplayText))
                    {
                        var displayText = new NSString(DisplayText);
                        var displayTextSize = displayText.StringSize(this.DisplayAttr);
                        // Centers the text vertically: with a bounds height of 20 and a text
                        // height of 14, y = (20 - 14) / 2 = 3.
                        var displayPoint = new PointF((float)bounds.X, (float)(bounds.Height - displayTextSize.Height) / 2);
                        lastLeft = displayPoint.X + (float)displayTextSize.Width;
                        displayText.DrawString(displayPoint, DisplayAttr);
                        displayText.Dispose();
                    }
                    #endregion

                    #region Set Button Title
                    if (!string.IsNullOrEmpty(ButtonTitle))
                    {
                        var buttonText = new NSString(ButtonTitle);
                        var btnTitleSize = buttonText.StringSize(this.ButtonAttr);
                        // Leaves a 4-point gap after the display text; display text drawn at x = 0
                        // with a width of 60 places the title at x = 64.
                        var btnPosition = new PointF(lastLeft + 4, (float)(bounds.Height - btnTitleSize.Height) / 2);
                        _buttonRect = new RectangleF(btnPosition.X, btnPosition.Y, (float)btnTitleSize.Width, (float)btnTitleSize.Height);

                        buttonText.DrawString(btnPosition, ButtonAttr);
                        buttonText.Dispose();
                    }
                    #endregion
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the attribute dictionary used for both measuring and drawing, pairing the given
        /// color with the field's own Font.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSColor textColor)
        {
            var dic = new NSMutableDictionary();
            dic.SetValueForKey(textColor, Foundation.NSAttributedString.ForegroundColorAttributeName);
            dic.SetValueForKey(this.Font, Foundation.NSAttributedString.FontAttributeName);
            return dic;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Passing null converts from window coordinates into this view's coordinates, matching
            // the space _buttonRect is stored in.
            var mouseLocationInView = this.ConvertPointFromView(theEvent.LocationInWindow, null);
            if (!string.IsNullOrEmpty(ButtonTitle) && this.IsMouseInRect(mouseLocationInView, _buttonRect))
            {
                _mouseDown = true;
            }
            else
            {
                // Presses outside the title keep the normal text field behavior.
                base.MouseDown(theEvent);
            }
        }
        public override void MouseUp(NSEvent theEvent)
        {
            var mouseLocationInView = this.ConvertPointFromView(theEvent.LocationInWindow, null);
            if (_mouseDown && !string.IsNullOrEmpty(ButtonTitle) && this.IsMouseInRect(mouseLocationInView, _buttonRect))
            {
                _mouseDown = false;
                if (ButtonClick != null)
                    ButtonClick(this, EventArgs.Empty);
            }
            else
            {
                base.MouseUp(theEvent);
            }
        }
        #endregion

        #region --Cursor
        public void RebindCursor()
        {
            // Calls addHandCursor after a 0.5 second delay, so the cursor rect uses _buttonRect as
            // it stands at that moment.
            this.PerformSelector(new ObjCRuntime.Selector("addHandCursor"), null, 0.5);
        }
        /// <summary>
        /// Exported so that the selector name used in RebindCursor resolves to this method.
        /// </summary>
        [Export("addHandCursor")]
        private void AddHandCursor()
        {
            this.AddCursorRect(_buttonRect, NSCursor.PointingHandCursor);
        }
        #endregion
    }
}
