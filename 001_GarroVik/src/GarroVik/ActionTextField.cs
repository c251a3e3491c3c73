/*
 * A text field that forwards mouse, key and text-change events through Activated, can draw its
 * text as an underlined link, shows a hand cursor on hover and lets a delegate take over key
 * equivalents. KeyUp and DidChange pass a single tbNSEventArgs to listeners and skip base handling
 * when a listener sets Cancel. The editing state in CurrentRange, IsDeleteForward,
 * IsDeleteBackward and IsPaste is reset by Clear at the end of every KeyUp, so it describes only
 * the keystroke in progress.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
	public delegate bool KeyEquivalentEventhandler (NSEvent theEvent);

	[Register ("ActionTextField")]
	public class ActionTextField : NSTextField
	{
		public event EventHandler<tbNSEventArgs> Activated;

		/// <summary>
		/// When set, its result fully replaces the base PerformKeyEquivalent handling.
		/// </summary>
		public KeyEquivalentEventhandler KeyEquivalentEvent;

		public bool AddHandCursor { get; set; }

		public bool AllowsLinkUrl { get; set; }

		NSMutableDictionary _textAttrible;

		NSMutableAttributedString _placeHolderAttrible;

		//正在输入
		public NSRange? CurrentRange { get; set; }

		public bool CanChangeRange { get; set; }

		//键盘删除
		public bool IsDeleteForward { get; set; }

		//键盘删除
		public bool IsDeleteBackward { get; set; }
		//粘贴
		public bool IsPaste { get; set; }

		public ActionTextField (IntPtr handle) : base (handle)
		{
		}

		public ActionTextField ()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		NSTrackingArea _trackingArea;

		NSTrackingArea TrackingArea {
			get {
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
				}
				return _trackingArea;
			}
			set {
				_trackingArea = value;
			}
		}

		/// <summary>
		/// If any step throws, the warning is logged and the partly filled dictionary is still
		/// returned.
		/// </summary>
		NSMutableDictionary getTextAttrible (NSObject textColor, bool underline)
		{
			NSMutableDictionary ret = new NSMutableDictionary ();
			try {
				NSMutableParagraphStyle style = new NSMutableParagraphStyle {
					Alignment = Alignment,
					LineBreakMode = Cell.LineBreakMode
				};
				ret.SetValueForKey (textColor, NSAttributedString.ForegroundColorAttributeName);
				ret.SetValueForKey (style, NSAttributedString.ParagraphStyleAttributeName);
				if (underline)
					ret.SetValueForKey (new NSNumber (1), NSAttributedString.UnderlineStyleAttributeName);
				ret.SetValueForKey (Font, NSAttributedString.FontAttributeName);
			} catch (Exception ex) {
				Log.Warning (ex, "ActionTextField.getTextAttrible");
			}
			return ret;
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			if (!AllowsLinkUrl) {
				base.DrawRect (dirtyRect);
				return;
			}
			// The attributes are built once and cached, so later changes to BackgroundColor, Font
			// or Alignment do not reach link drawing. The text colour comes from BackgroundColor.
			if (_textAttrible == null) {
				_textAttrible = getTextAttrible (BackgroundColor, true);
			}
			NSString link = new NSString (this.StringValue);
			// Replaces the cell's own drawing entirely: only StringValue is drawn, inside Bounds,
			// with the cached attributes.
			link.DrawString (this.Bounds, _textAttrible);
			link.Dispose ();
		}

		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			this.RemoveTrackingArea (TrackingArea);
			TrackingArea = null;
			this.AddTrackingArea (TrackingArea);
		}

		public override void MouseDown (NSEvent theEvent)
		{
			base.MouseDown (theEvent);
			onActivated (theEvent, EventTypeEnum.MouseDown);
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			if (AddHandCursor) {
				NSCursor.PointingHandCursor.Set ();
			}
			base.MouseEntered (theEvent);
		}

		/// <summary>
		/// Empty override, so the base cursor update does not run and the cursor changes only in
		/// MouseEntered and MouseExited.
		/// </summary>
		public override void CursorUpdate (NSEvent theEvent)
		{
		}

		public override void MouseExited (NSEvent theEvent)
		{
			if (AddHandCursor) {
				NSCursor.ArrowCursor.Set ();
			}
			base.MouseExited (theEvent);
		}

		public override void KeyUp (NSEvent theEvent)
		{
			tbNSEventArgs e = new tbNSEventArgs(theEvent, EventTypeEnum.KeyUp);
			onActivated (e);  
			if (!e.Cancel)
				base.KeyUp (theEvent);
			// Runs even when a listener cancelled, so the flags never carry over to the next
			// keystroke.
			Clear ();
		}

		public void Clear ()
		{
			CurrentRange = null;
			IsDeleteForward = false;
			IsDeleteBackward = false;
			IsPaste = false;
		}

		public override void DidChange (NSNotification notification)
		{
			tbNSEventArgs e = new tbNSEventArgs (notification, EventTypeEnum.DidChange);
			onActivated (e);
			if (!e.Cancel)
			base.DidChange (notification);
			#region 改变文字位置

			// When CanChangeRange is on and a range was recorded, the caret collapses to that
			// range's start; for example, location 5 gives an empty selection at 5.
			if (CanChangeRange) {
				if (CurrentRange.HasValue)
					CurrentEditor.SelectedRange = new NSRange (CurrentRange.Value.Location, 0);
			}
			#endregion
		}

		void onActivated (NSEvent theEvent, EventTypeEnum eventType)
		{
			if (Activated != null)
				Activated (this, new tbNSEventArgs (theEvent, eventType));
		}

		void onActivated (tbNSEventArgs e)
		{
			if (Activated != null)
				Activated (this, e);
		}

		public override bool PerformKeyEquivalent (NSEvent theEvent)
		{
			if (KeyEquivalentEvent != null) {
				return KeyEquivalentEvent (theEvent);
			} else
			return base.PerformKeyEquivalent (theEvent);
		}


		void ReleaseDesignerOutlets ()
		{
		}	
	}
}
