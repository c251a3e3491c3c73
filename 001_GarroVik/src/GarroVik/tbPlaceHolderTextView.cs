/*
 * Text view that draws grey placeholder text while it is empty and exposes hooks for key and
 * text-change events. The placeholder is built as an attributed string on the first draw and
 * cached. KeyDown records the key code and lets KeyDownEvent handlers cancel the key before normal
 * handling, and DidChangeText passes the last recorded key code to DidTextChange.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

#region pretty code
namespace GarroVik
{
	/// <summary>
	/// Register exposes the class under this name to Objective-C, so nib files can create it.
	/// </summary>
	[Register ("tbPlaceHolderTextView")]
	public class tbPlaceHolderTextView : AppKit.NSTextView
	{
		public string PlaceholderString { get; set; }

		/// <summary>
		/// These hooks are public delegate fields rather than events, so any code holding the view
		/// can replace them.
		/// </summary>
		public EventHandler<tbNSEventArgs> DidTextChange;

		public EventHandler<tbNSEventArgs> KeyDownEvent;

		public EventHandler<tbNSEventArgs> KeyUpEvent;

		/// <summary>
		/// Set in KeyDown and read in DidChangeText; a change not caused by a key press carries the
		/// code of the previous key.
		/// </summary>
		private int _lastKeyCode;

		public tbPlaceHolderTextView ()
		{
			Initialize ();
		}

		public tbPlaceHolderTextView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public tbPlaceHolderTextView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		NSMutableAttributedString _placeHolderString;

		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			base.DrawRect (dirtyRect);

			if (this.Value.IsEmpty () && PlaceholderString.IsNotEmpty ()) {
				// Cached after the first draw, so a later change to PlaceholderString is not
				// shown.
				if (_placeHolderString == null) {
					_placeHolderString = getPlaceholderAttributedString (PlaceholderString, NSTextAlignment.Left);
				}
				// Drawn 4 points in from the left and 1 point below the top, narrowed by the same
				// 4 points.
				_placeHolderString.DrawInRect (new CoreGraphics.CGRect (4, -1, this.Bounds.Width - 4, this.Bounds.Height));
			}
		}

		NSMutableAttributedString getPlaceholderAttributedString (string str1, NSTextAlignment textAlignment = NSTextAlignment.Left, float fontSize = 13f)
		{
			NSMutableAttributedString str = new NSMutableAttributedString ();
			str.BeginEditing ();
			// Default size 13, in the light grey theme colour.
			str.Append (new NSAttributedString (str1, ThemeFont.SystemFontOfSize (fontSize), ThemeColor.LightGrey, null, null, null, null, NSUnderlineStyle.None, NSUnderlineStyle.None, null, 0f, null, null, false, null, NSLigatureType.Default, 0f, 0f, 0f, 0f, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));

			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle ();
			paragraphStyle.LineBreakMode = NSLineBreakMode.ByWordWrapping;
			paragraphStyle.Alignment = textAlignment;
			// The paragraph style covers the whole string, so word wrapping and alignment apply to
			// all of it.
			str.AddAttribute (NSStringAttributeKey.ParagraphStyle, paragraphStyle, new NSRange (0, str.Length));
			str.EndEditing ();
			return str;
		}

		public override void DidChangeText ()
		{
			base.DidChangeText ();
			if (DidTextChange != null) {
				tbNSEventArgs args = new tbNSEventArgs (_lastKeyCode);
				DidTextChange (this, args);
			}
		}

		public override void KeyDown (NSEvent theEvent)
		{
			_lastKeyCode = theEvent.KeyCode;
			tbNSEventArgs arg = new tbNSEventArgs (theEvent);
			KeyDownEvent?.Invoke (this, arg);
			// A handler that sets Cancel stops the key from reaching the text view, so nothing is
			// typed.
			if (arg.Cancel == false) {
				base.KeyDown (theEvent);
			}
		}

		public override void KeyUp (NSEvent theEvent)
		{
			tbNSEventArgs arg = new tbNSEventArgs (theEvent);
			KeyUpEvent?.Invoke (this, arg);
			// Same cancel rule as KeyDown, applied to key release.
			if (arg.Cancel == false) {
				base.KeyUp (theEvent);
			}
		}
	}
}
#endregion
