/*
 * A text view that exposes mouse, key, resize, text-change and drag hooks, and can grow its
 * enclosing scroll view or window to fit its text. The mouse and key overrides build a
 * tbNSEventArgs, raise the matching handler, and call base only if no handler set Cancel. When
 * AllowsAutoResize is on, each Value assignment and each text change runs reHeight. reHeight lays
 * out the text, clamps the height between MinRowHeight and the MaxRows line cap, and applies the
 * height difference to the window frame or to the scroll view's superview. The view is taken to
 * sit two levels under an NSScrollView.
 */
using System;
using CoreGraphics;
using AppKit;
using CoreAnimation;
using Foundation;

namespace GarroVik
{
	[Register("tbTextView")]
    public class tbTextView : NSTextView
    {
        public EventHandler<tbNSEventArgs> MouseUpEvent;
        public EventHandler<tbNSEventArgs> MouseDownEvent;
        public EventHandler<tbNSEventArgs> KeyDownEvent;
        public EventHandler<tbNSEventArgs> KeyUpEvent;
        public EventHandler<tbNSEventArgs> ResizeEvent;

        public EventHandler<tbNSEventArgs> DidTextChange;

        public event KeyEquivalentEventhandler KeyEquivalentEvent;

        public event EventHandler<NSEvent> FlagsChangedEventHandler;

        public delegate NSDragOperation DragOperationEventHandler(NSDraggingInfo sender);
        /// <summary>
        /// Extra height added to the window or container on every resize step, on top of the text's
        /// own height change.
        /// </summary>
        public nfloat AdjustHeight{ get; set;}

        public string OriginalValue { get; set; }

        bool _allowsDrawInsertionPoint = true;

        public tbTextView ()
        {
            commonInit ();
        }

        public tbTextView (IntPtr handle) : base (handle)
        {
            commonInit ();
        }

        [Export ("initWithCoder:")]
        public tbTextView (NSCoder coder) : base (coder){
            commonInit ();
        }

        void commonInit(){
            // Every constructor sets this, so by default resizing goes to the window.
            ResizeWindow = true;
        }

        /// <summary>
        /// Starts at 15; a stored 0 is read back as 1, so reHeight never clamps the height to zero.
        /// </summary>
        public float MinRowHeight {
            get{
                if (_minRowHeight == 0) {
                    _minRowHeight = 1;
                }
                return _minRowHeight;
            }
            set{
                _minRowHeight = value;
            } 
        }

        /// <summary>
        /// A value of 0 or below means reHeight applies no line cap.
        /// </summary>
        int _maxRows;
        public int MaxRows{ 
            get{
                return _maxRows;
            }
            set{ 
                _maxRows = value;
            }
        }
        float _minRowHeight = 15;

        public override  string Value {
            get {
                return base.Value;
            }
            set {
                base.Value = value;
                // Programmatic assignment also resizes when AllowsAutoResize is on, alongside the
                // DidChangeText path used for edits.
                if (AllowsAutoResize) {
                    reHeight ();
                }
            }
        }

        #region Height
        public bool AllowsAutoResize { get; set; }
        public bool ResizeWindow { get; set; }
        #endregion

        #region AllowsDrawInsertionPoint 
        public bool AllowsDrawInsertionPoint
        {
            get { return _allowsDrawInsertionPoint; }
            set { _allowsDrawInsertionPoint = value; }
        }
        /// <summary>
        /// Hides the caret whenever AllowsDrawInsertionPoint is false.
        /// </summary>
        public override bool ShouldDrawInsertionPoint
        {
            get { return AllowsDrawInsertionPoint; }
        }
        #endregion

        public override void MouseUp (NSEvent theEvent)
        {
            var arg = new tbNSEventArgs (theEvent);
            MouseUpEvent?.Invoke (this, arg);
            if (!arg.Cancel) {
                base.MouseUp (theEvent);
            }
        }

        /// <summary>
        /// Stored by KeyDown so that DidChangeText can report the key that led to the change.
        /// </summary>
        int _lastKeyCode;

        /// <summary>
        /// Sizes the view to its laid-out text height and resizes the enclosing scroll view to that
        /// height, lowering its Y by the difference so its top edge stays put. For example, scroll
        /// height 30 and text height 45 move Y down by 15 and make the height 45. It returns 0 when
        /// nothing changed, otherwise the new scroll height.
        /// </summary>
        public nfloat FitHeight ()
        {
            this.LayoutManager.EnsureLayoutForTextContainer (TextContainer);
            nfloat thisheight = this.LayoutManager.GetUsedRectForTextContainer (TextContainer).Height;
            this.SetFrameSize ( new CGSize (this.Frame.Width,thisheight).ToInt ());

            NSScrollView scroll = Superview.Superview.ToObject<NSScrollView> ();
            float newHeight = (float)(thisheight - scroll.Frame.Height);
            if (newHeight == 0) {
                return 0;
            }
            CGRect frame = scroll.Frame;
            scroll.Frame = new CGRect (frame.X, frame.Y-newHeight, frame.Width, thisheight).ToInt ();

            return scroll.Frame.Height;
        }

        public override void KeyDown (NSEvent theEvent)
        {
            _lastKeyCode = theEvent.KeyCode;

			var args = new tbNSEventArgs (theEvent);
            KeyDownEvent?.Invoke (this, args);
            if (!args.Cancel) {
                base.KeyDown (theEvent);
            }
        }

        public override void KeyUp (NSEvent theEvent)
        {
            var args = new tbNSEventArgs (theEvent);
            KeyUpEvent?.Invoke (this, args); 
            if (!args.Cancel) {
                base.KeyUp (theEvent);
            }
        }

        public override void MouseDown (NSEvent theEvent)
        {
            var args = new tbNSEventArgs (theEvent);
            MouseDownEvent?.Invoke (this, args);
            if (!args.Cancel) { 
                base.MouseDown (theEvent);
            }
        }

        /// <summary>
        /// Adds a tracking area at the nib bounds and clears the text; clearing runs reHeight if
        /// AllowsAutoResize is already on. It also turns off continuous spell checking.
        /// </summary>
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
            // 建立游標方法2
            // 指標感應區域開始
            NSTrackingAreaOptions opts = NSTrackingAreaOptions.MouseEnteredAndExited
                | NSTrackingAreaOptions.MouseMoved
                | NSTrackingAreaOptions.ActiveAlways;
            var area = new NSTrackingArea (Bounds, opts, this, null);
            AddTrackingArea (area);
            // 指標感應區域結束
            DrawsBackground = false;

            this.Value = "";
            LayoutManager.EnsureLayoutForTextContainer (TextContainer);
            base.ContinuousSpellCheckingEnabled = false;
        }


        public override void DidChangeText ()
        {
            base.DidChangeText ();
            if (AllowsAutoResize) {
                reHeight ();
            }
            if (DidTextChange != null) {
                // These args carry the last key code instead of an event.
                tbNSEventArgs e = new tbNSEventArgs (_lastKeyCode);
                DidTextChange (this, e);
            }
        }

        float fontHeight {
            get{ 
                return 12;
            }
        }
        /// <summary>
        /// Estimates the line count as the text width divided by the width left beside the vertical
        /// scroller, rounded, plus one, plus one per newline. For example, 300 over (200 - 15)
        /// rounds to 2, giving 3.
        /// </summary>
        int getNumberOfLines ()
        {
            int number = 0;

            number = (int)Math.Round ((decimal)(TextStorage.Size.Width / (Frame.Width-((NSScrollView)this.Superview.Superview).VerticalScroller.Frame.Width))) + 1;


            if (TextStorage.Value.IndexOf ("\n") >= 0 ) {
                int rows = TextStorage.Value.Split ('\n').Length - 1;
                number += rows;
            }

            return number;
        }
      
        /// <summary>
        /// Worked example: text height 40 with MaxRows 3 gives 40/12 ≥ 3, so the height is capped
        /// at 36. With a scroll height of 15, newHeight is 21; that is added to the window height
        /// and subtracted from its Y.
        /// </summary>
        void reHeight()
        {
            this.LayoutManager.EnsureLayoutForTextContainer (TextContainer);
            var textHeight = this.LayoutManager.GetUsedRectForTextContainer (TextContainer).Height;

            // The scroll view is read here only for its current height and its superview.
            NSScrollView scroll = this.Superview.Superview.Animator as NSScrollView;
            if (textHeight < (nfloat)MinRowHeight) {
                textHeight = (nfloat)MinRowHeight;
            }

            if (MaxRows > 0) {
                if (textHeight/(nfloat)fontHeight >= (nfloat)MaxRows) {
                    textHeight = MaxRows * fontHeight;
                }
            }

            float newHeight = (float)(textHeight - scroll.Frame.Height);

            if (newHeight == 0) {
                return;
            }

            if (this.Window != null && ResizeWindow) {
                var winFrame = this.Window.Frame;
                winFrame.Height += newHeight + AdjustHeight;
                winFrame.Y -= newHeight;
                // The window frame changes only while the new height stays above the window's
                // minimum; ResizeEvent fires either way.
                if (winFrame.Height > this.Window.MinSize.Height) {
                    this.Window.SetFrame (winFrame.ToInt (), true);
                }
            } else { 
                // Without a window, or with ResizeWindow off, the scroll view's superview grows
                // instead and keeps its width.
                if (scroll != null) {
                    var superFrame = scroll.Superview.Frame;
                    superFrame.Height += newHeight + AdjustHeight;
                    scroll.Superview.SetFrameSize (new CGSize(superFrame.Width,superFrame.Height).ToInt());
                }
            }
            ResizeEvent?.Invoke (this, new tbNSEventArgs(newHeight));
        }


        /// <summary>
        /// Starts with an empty handler, so it is non-null and drags are accepted as copies until
        /// every handler is removed.
        /// </summary>
        public event EventHandler PerformDragEventhandler =(a,b)=>{ return;};


        public override NSDragOperation DraggingUpdated (NSDraggingInfo sender)
        {
            // An attached DraggingOperation handler decides the operation in place of the default.
            if (DraggingOperation != null) {
                return DraggingOperation (sender);
            } 
            if (PerformDragEventhandler == null) {
                return NSDragOperation.None;
            }
            return NSDragOperation.Copy;
         }

        public override bool PerformDragOperation (NSDraggingInfo sender)
        {
            if (PerformDragEventhandler != null) {
                // The dragging info is passed as the handler's sender argument.
                PerformDragEventhandler (sender, EventArgs.Empty);
                return true;
            }
            return false;
        }
        public event DragOperationEventHandler DraggingOperation;

        public override bool PerformKeyEquivalent (NSEvent theEvent)
        { 
            // Observers see every key equivalent but cannot consume it, because base handling
            // always runs afterwards.
            KeyEquivalentEvent?.Invoke (theEvent);
            return base.PerformKeyEquivalent (theEvent);
        }

        public override void FlagsChanged (NSEvent theEvent)
        { 
            FlagsChangedEventHandler?.Invoke (this, theEvent);
            base.FlagsChanged (theEvent);
        }

        protected void ReleaseDesignerOutlets ()
		{ 
		}
	}
}
