/*
 * A text field that measures its own text, trims typed input to a length limit, reports clicks
 * through Activated, and tracks pointer hover to draw a rounded outline. Hover comes from a
 * tracking area that is rebuilt on every tracking update. Setting IsMouseEntered marks the field
 * for redraw. DrawRect then strokes the outline only for a non-editable field whose Object is an
 * AirFriend that is neither verifying nor of the team account type.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register("tbTextField")]
	public class tbTextField : NSTextField ,IResizeControl
	{
        NSTrackingArea _trackingArea;
        bool _isMouseEntered;
        public event EventHandler Resize;
        public event EventHandler Activated;

        public bool IsFontBold {get;set;}

		public bool IsFontUnderline { get; set; }

        /// <summary>
        /// Zero, which AwakeFromNib sets, disables the limit; a positive value makes KeyUp truncate
        /// StringValue.
        /// </summary>
        public int LimitLength { get; set; }

        #region 更新
        public NSObject Object { get; set; }

        #endregion

        NSTrackingArea TrackingArea {
            get{ 
                if (_trackingArea == null) {
                    _trackingArea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);
                }
                return _trackingArea;
            }
            set{ 
                _trackingArea = value;
            }
        }

        public bool IsMouseEntered { 
            get{ 
                return _isMouseEntered;
            }
            set{ 
                // Setting this forces a redraw, so DrawRect adds or drops the hover outline.
                _isMouseEntered = value;
                this.NeedsDisplay = true;
            }
        }

		public tbTextField (IntPtr handle) : base (handle)
		{
		}

		public tbTextField ()
		{
		}

        public override void UpdateTrackingAreas ()
        {
            base.UpdateTrackingAreas ();
            RemoveTrackingArea (TrackingArea);

            TrackingArea = null;
            AddTrackingArea (TrackingArea);
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
            DrawsBackground = false;
            this.LimitLength = 0;
        }


        public CGSize MinimumSize { get; set; }

        /// <summary>
        /// Measures StringValue with attributes built from the text colour, alignment, line break
        /// mode and font, inside a temporary autorelease pool.
        /// </summary>
        public CGSize TitleSize {
            get
            {
                CGSize size = CGSize.Empty;
                using (new NSAutoreleasePool()) {
                    var att = getTextAttrible (TextColor);
                    using (NSString nsString = new Foundation.NSString (StringValue)){
                        size = nsString.StringSize (att);
                    }
                    att.Dispose();
                }
                return size;
            }
        }

        public object RightSideControl { get; set; }

        public object LeftSideControl { get; set; }

        public CGRect DockMargin{ get; set; }

        public bool AutoSize { get;set; }

        void onResize ()
        {
            // Resize is raised only when AutoSize is set.
            if (AutoSize) {
                Resize?.Invoke (this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the attribute dictionary used for measuring; bold sets a stroke width of 1 and
        /// underline sets an underline style of 1. On any failure it returns whatever entries were
        /// added before the error.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor)
        {
            var value = new NSMutableDictionary ();

            try{ 

                var paragraph = new NSMutableParagraphStyle ();
                paragraph.Alignment = Alignment;
                paragraph.LineBreakMode = Cell.LineBreakMode;

                value.SetValueForKey (textColor, NSStringAttributeKey.ForegroundColor);
                value.SetValueForKey (paragraph, NSStringAttributeKey.ParagraphStyle);
                if (IsFontBold) {
                    value.SetValueForKey (new NSNumber (1), NSStringAttributeKey.StrokeWidth);
                }

				if (IsFontUnderline) {
					value.SetValueForKey(new NSNumber(1),NSStringAttributeKey.UnderlineStyle);
				}

                value.SetValueForKey(NSFont.FromFontName(Font.FamilyName,Font.PointSize), NSStringAttributeKey.Font); 
            }
            catch(Exception ex)
			{
                Log.Warning(ex, "getTextAttrible");
            }

			return value;
		}

        public override void KeyUp (NSEvent theEvent)
        { 
            // Truncation happens at key up, after the character has been typed; for example,
            // LimitLength 5 turns "abcdef" into "abcde".
            if (LimitLength > 0) {
                if (StringValue.Length > LimitLength) {
                    StringValue = StringValue.Substring (0, LimitLength);
                } 
            }  
            base.KeyUp (theEvent);
        }

        public override void MouseDown (NSEvent theEvent)
        {
            base.MouseDown (theEvent);
            // Raised after base handling of the click.
            Activated?.Invoke (this, EventArgs.Empty);
        }

        public override void MouseEntered (NSEvent theEvent)
        {
            base.MouseEntered (theEvent);
            IsMouseEntered = true;
        }

        public override void MouseExited (NSEvent theEvent)
        {
            base.MouseExited (theEvent);
            IsMouseEntered = false;
        }

        #region 更新

        public override void DrawRect (CGRect dirtyRect)
        { 
            base.DrawRect (dirtyRect);
            var friend = Object as AirFriend;
            if(friend != null && !friend.IsVerifying){
                if (friend.AccountType != AirAccountType.GarroVikTeam && IsMouseEntered && !Editable) {
                    ThemeColor.Gainsboro.Set ();
                    var bounds = this.Bounds;
                    // Adds 14 points to the text width; when the result is narrower than the
                    // field, the outline is centred horizontally. For example, a field 200 wide
                    // with text 86 wide gives a 100-wide rect at X 50.
                    var textWidth = this.AttributedStringValue.Size.Width + 14;//文本寬度
                    if( textWidth  < bounds.Width){ //當文本寬度 < 欄位實際寬度
                        bounds = new CGRect((bounds.Width-textWidth)/2,0,textWidth,bounds.Height).ToInt();
                    }
                    var path = NSBezierPath.FromRoundedRect (bounds,3,3);
                    // The path is set as the clip before stroking, so only the part of the line
                    // inside the path is drawn.
                    path.AddClip ();
                    path.Stroke ();
                    path.Dispose ();
                }

            }
        }

        #endregion

        protected void ReleaseDesignerOutlets ()
		{ 
		}
	}
}
