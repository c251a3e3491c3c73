/*
 * Plays an animated image file frame by frame inside an image view and reports clicks and hover.
 * StartAnimate loads a CGImageSource and starts a background NSThread. That thread's run loop
 * fires a repeating timer, and each tick hops to the main thread to decode the next frame and swap
 * it into Image, disposing the old one. StopAnimate clears the _animated flag, cancels the thread
 * and wakes its run loop, so the loop exits and invalidates the timer. A tracking area, rebuilt on
 * every tracking-area update, drives the hand cursor and MouseOperate.
 */
using System;
using Foundation;
using AppKit;
using Newtonsoft.Json.Linq;
using ImageIO;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
	[Register ("ActionImageView")]
	public class ActionImageView : NSImageView
	{
		/// <summary>
		/// Raised after the base class has handled the mouse-down.
		/// </summary>
		public event EventHandler Activated;

		public bool AllowAddHandCursor{ get; set; }

		public bool IsCustom{ get; set; }

		public string ActionID { get; set; }

		/// <summary>
		/// Index of the frame on screen. runGifAnimate advances it before decoding, so the first
		/// frame shown after StartAnimate is index 1, not 0.
		/// </summary>
		private nint _imageIndex = 0;
		private double _interval=0.1;
		private CGImageSource _imageSource;

		private bool _animated = false;

		private NSThread _thdAnimate;
		private NSTimer _tmrAnimate;

		/// <summary>
		/// Called with true when the pointer enters the view and with false when it leaves.
		/// </summary>
		public EventHandler<bool> MouseOperate;

		public ActionImageView ()
		{
			
		}

		public ActionImageView (CGRect frame)
		{
			Frame = frame;
		}

		public ActionImageView (IntPtr handle) : base (handle)
		{
			
		}

		public override void MouseDown (NSEvent theEvent)
		{
			base.MouseDown (theEvent);
			if (Activated != null)
			Activated (this, EventArgs.Empty);
		}

		public void StartAnimate (string imagePath, double interVal = 1)
		{
			setImageSource (imagePath);
			// Stopping comes before the flags are reset; in the other order StopAnimate would
			// clear the _animated flag that was just set.
			StopAnimate ();
			_imageIndex = 0;
			_interval = interVal;
			_animated = true;
			_thdAnimate = new NSThread (this, new ObjCRuntime.Selector ("animateStart"), null);
			_thdAnimate.Start ();
		}

		private string _imagePath = "";

		void setImageSource (string imagePath)
		{
			try {
				// The source is rebuilt only when a non-empty path fails the Compare check against
				// the stored path, or when no source exists yet. An empty path with an existing
				// source keeps the old frames.
				if ((imagePath.IsNotEmpty () && !_imagePath.Compare (imagePath)) || _imageSource == null) {
					_imagePath = imagePath;
					if (_imageSource != null) {
						_imageSource.Dispose ();
						_imageSource = null;
					}
					_imageSource = CGImageSource.FromUrl (NSUrl.FromFilename (_imagePath));
					
				}
			} catch (Exception e) {
				Log.Warning(e,"setImageSource");
			}
		}

		public void StopAnimate ()
		{
			_animated = false;
			_tmrAnimate = null;
			if (_thdAnimate != null) {
				_thdAnimate.Cancel ();
				// Runs the empty animateWake on the animation thread so its blocked RunUntil
				// returns and the loop sees IsCancelled.
				PerformSelector (new ObjCRuntime.Selector ("animateWake"), _thdAnimate, null, false);
				_thdAnimate = null;
			}
		}

		[Export ("animateWake")]
		void animateWake ()
		{
		}

		[Export ("animateStart")]
		void animateStart ()
		{
			try {
				runGifAnimate ();
				// The timer is scheduled on this background thread's run loop, so it fires only
				// while the loop below keeps that run loop spinning.
				var timer = NSTimer.CreateScheduledTimer (_interval, this, new ObjCRuntime.Selector ("runGifAnimate"), null, true);
				_tmrAnimate = timer;
				while (!NSThread.Current.IsCancelled && NSRunLoop.Current.RunUntil (NSRunLoopMode.Default, NSDate.DistantFuture)) {
				}
				timer.Invalidate ();
				timer.Dispose ();
			} catch (Exception ex) {
				Log.Warning (ex.ToString (), "animateStart");
			}
		}

		[Export ("runGifAnimate")]
		void runGifAnimate ()
		{
			// Skips queuing main-thread work once stopped. The flag is checked again inside the
			// block because it may change before the block runs.
			if (!_animated)
				return;
			this.InvokeOnMainThread (() => {
				try {
					if (_animated && _imageSource != null) {
						// Wraps round the frame count: with 3 frames the sequence is 1, 2, 0, 1,
						// and so on. A source with no frames makes the modulo throw, and the catch
						// logs it.
						_imageIndex = (_imageIndex + 1) % _imageSource.ImageCount;
						var imageRef = _imageSource.CreateImage ((int)_imageIndex, (CGImageOptions)null);
						if (imageRef != null) {
							var img = new NSImage (imageRef, new CGSize (imageRef.Width, imageRef.Height));
							if (img != null && img.IsValid)
								displayImage = img;
							imageRef.Dispose ();
						}
					}
				} catch (Exception ex) {
					Log.Warning (ex, "runGifAnimate");
				}

			});
		}

		NSImage displayImage {
			get {
				return this.Image;
			}
			set {
				// The replaced image is disposed here, so callers must not keep using an image
				// once it has been replaced.
				if (this.Image != null)
					this.Image.DisposeEx ();
				Image = value;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		NSTrackingArea _trackingArea;

		NSTrackingArea TrackingArea {
			get {
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways, this, null);
				}
				return _trackingArea;
			}
			set {
				_trackingArea = value;
			}
		}

		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			// The getter creates an area if none exists, so removal always has a target. Nulling
			// it then makes the getter build a fresh one from the current Bounds.
			this.RemoveTrackingArea (TrackingArea);
			TrackingArea = null;
			this.AddTrackingArea (TrackingArea);
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			if (AllowAddHandCursor) {
				NSCursor.PointingHandCursor.Set ();
			}
			if (MouseOperate != null)
				MouseOperate (this, true);
			base.MouseEntered (theEvent);
		}

		public override void MouseExited (NSEvent theEvent)
		{
			if (AllowAddHandCursor) {
				NSCursor.ArrowCursor.Set ();
			}
			if (MouseOperate != null)
				MouseOperate (this, false);
			base.MouseExited (theEvent);
		}


		void ReleaseDesignerOutlets ()
		{
		}
	}
}
