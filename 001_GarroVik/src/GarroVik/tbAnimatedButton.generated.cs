// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using ImageIO;
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;
using CoreGraphics;

namespace GarroVik {
	/// <summary>
	/// A button that draws its own image and can cycle through frames. A worker thread runs a
	/// repeating timer, and each tick takes the next frame from ImageSources, or from a
	/// CGImageSource loaded from a file, and sets it on the main thread.
	/// </summary>
	[Register ("tbAnimatedButton")]
	public class tbAnimatedButton : NSButton {
		private CGImageSource _imageSource;
		private string _imagePath;
		private NSThread _thdAnimate;
		private NSTimer _tmrAnimate;
		/// <summary>
		/// The index advances before each frame is shown, so the first tick displays frame 1, not
		/// frame 0.
		/// </summary>
		private nint _imageIndex = 0;
		private double _interval = 0.1;
		private bool _animated;
		private NSImage _image;


		#region PROPERTY ***************************************************

		public NSImage[] ImageSources { get; set; }

		#endregion

		#region INIT *******************************************************
		public tbAnimatedButton () : base ()
		{

		}

		public tbAnimatedButton(IntPtr handle) : base(handle)
		{

		}

		#endregion

		#region EVENTS ******************************************************
		/// <summary>
		/// Restarts animation using whatever frames are already present, either ImageSources or the
		/// current image source. The default interval is one second.
		/// </summary>
		public void StartAnimate(double interVal = 1)
		{
			_imageIndex = 0;
			_interval = interVal;
			_animated = true;

			// This runs after _animated is set, so only the previous worker thread is cancelled.
			// The new thread then starts with the new interval.
			stopAnimate();

			_thdAnimate = new NSThread(this, new ObjCRuntime.Selector("animateStart"), null);
			_thdAnimate.Start();
		}

		public void SetImageWithFile(string imagePath, bool animated, double interval = 0.1)
		{
			_imagePath = imagePath;
			_animated = animated;
			_interval = interval;
			_imageIndex = 0;

			stopAnimate();


			if (animated) {
				// The imageSource setter disposes any previous source before storing this one.
				imageSource = CGImageSource.FromUrl (NSUrl.FromFilename (_imagePath));
				// On failure no thread starts, _animated stays true and the button keeps its
				// current image.
				if (imageSource == null || imageSource.ImageCount == 0) {
					Log.Error ("tbAnimatedButton create cgimagesource fail!, image path: {0}", _imagePath);
					return;
				}
				_thdAnimate = new NSThread(this, new ObjCRuntime.Selector("animateStart"), null);
				_thdAnimate.Start();
			} else {
				Image = NSImage_Extension.LocalImage(_imagePath);
			}

		}

		/// <summary>
		/// Runs on the worker thread. It shows the next frame at once, then schedules a repeating
		/// timer on this thread's run loop.
		/// </summary>
		[Export("animateStart")]
		private void animateStart()
		{
			try
			{
				runGifAnimate();

				// Scheduled on the worker thread's run loop, which is run until the thread is
				// cancelled; the timer is then invalidated on this same thread.
				var interval = _interval;
				var timer = NSTimer.CreateScheduledTimer(interval, this, new ObjCRuntime.Selector("runGifAnimate"), null, true);
				_tmrAnimate = timer;
				var thread = NSThread.Current;
				while (!thread.IsCancelled)
				{
					// The loop wakes at least once per interval to check for cancellation. With
					// 0.1 s, a stop is noticed within about 0.1 s.
					NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(interval));
				}
				timer.Invalidate();
				timer.Dispose();
			}
			catch (Exception e)
			{
				Log.Warning(e.ToString(), "animateStart");
			}
		}

        [Export("runGifAnimate")]
		private void runGifAnimate()
		{
			// While _animated is false, ticks do nothing but the thread keeps running.
			if (!_animated) {

				return;
			}
			// Frame changes are marshalled to the main thread because the Image setter redraws the
			// view and disposes the previous image.
			InvokeOnMainThread(() => {
                    if (ImageSources != null && ImageSources.Length > 0)
                    {
                        // The index wraps around. With 3 frames, index 2 goes to 0. ImageSources
                        // takes priority over the file source when both exist.
                        _imageIndex = (_imageIndex + 1) % ImageSources.Length;
                     

                        var cgImage = ImageSources[_imageIndex].CGImage;
                        if (cgImage != null)
                        {
                            var newImage = new NSImage(cgImage, new CGSize(cgImage.Width, cgImage.Height));
                            if (newImage != null && newImage.IsValid)
                            {
                                Image = newImage;
                            }
                            cgImage.Dispose();
                        }
                    }
                    else if (_imageSource != null )
                    {
                        _imageIndex = (_imageIndex + 1) % _imageSource.ImageCount;
                        

                        var cgImage = _imageSource.CreateImage((int)_imageIndex, null);
                        if (cgImage != null)
                        {
                            var newImage = new NSImage(cgImage, new CGSize(cgImage.Width, cgImage.Height));
                            if (newImage != null && newImage.IsValid)
                            {
                                
                                Image = newImage;
                            }
                            cgImage.Dispose();
                        }
                    }
            });

		}
		#endregion


		#region OVERRIDES ***************************************************

		/// <summary>
		/// Setting a different image disposes the old one, so an image must not be reused after it
		/// has been replaced. Reassigning the same image does nothing.
		/// </summary>
		public override NSImage Image
		{
			get
			{
				return _image;
			}
			set
			{
				if (_image != value)
				{
					if (_image != null)
					{
						_image.Dispose();
					}
					_image = value;
					NeedsDisplay = true;
				}
			}
		}

		public override void DrawRect(CGRect dirtyRect)
		{

			try
			{


				if (NSImage_Extension.IsValid (_image)) {

					var imgSize = _image.Size;

					// A smaller image is centred. A larger one starts at the origin and is
					// squeezed into the bounds: for 40×40 bounds and a 60×20 image, the target is
					// (0, 10, 40, 20).
					var imgX = Bounds.Width > imgSize.Width ? (Bounds.Width - imgSize.Width) / 2.0f : 0;
					var imgY = Bounds.Height > imgSize.Height ? (Bounds.Height - imgSize.Height) / 2.0f : 0;
					var width = imgSize.Width < Bounds.Width ? imgSize.Width : Bounds.Width; //有时候图像比控件大
					var height = imgSize.Height < Bounds.Height ? imgSize.Height : Bounds.Height;

					var target = new CGRect(imgX, imgY, width, height).ToInt();
					var source = new CGRect(CGPoint.Empty, imgSize);
					if (Enabled)
					{
						_image.Draw(target, source, NSCompositingOperation.SourceOver, 1, true, null);
					}
					else
					{
						// A disabled button draws its image with PlusDarker compositing instead of
						// SourceOver.
						_image.Draw(target, source, NSCompositingOperation.PlusDarker, 1, true, null);
					}
				}
			}
			catch (Exception e) { Log.Warning(e, "tbAnimatedButton.DrawRect"); }
		}

		/// <summary>
		/// Only the timer reference is dropped here. Cancelling the thread is what makes the worker
		/// stop its timer.
		/// </summary>
		private void stopAnimate()
		{
			// The worker thread invalidates its own timer and leaves its run loop once cancelled.
			if (_tmrAnimate != null)
			{
				_tmrAnimate = null;
			}
			if (_thdAnimate != null)
			{
				_thdAnimate.Cancel();
				_thdAnimate = null;
			}
		}

		/// <summary>
		/// Stops the animation and disposes the file source. The frames in ImageSources are cleared
		/// from the array, not disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			this.stopAnimate();

			if (ImageSources != null && ImageSources.Length > 0)
			{
				Array.Clear(ImageSources, 0, ImageSources.Length);
				ImageSources = null;
			}
			if (_imageSource != null)
			{
				_imageSource.Dispose();
				_imageSource = null;
			}
		}

		private CGImageSource imageSource
		{
			get
			{
				return _imageSource;
			}
			set
			{
				// A source that differs from the current one is stored only after the old one has
				// been disposed.
				if (_imageSource != value)
				{
					if (_imageSource != null)
					{
						_imageSource.Dispose();
					}
					_imageSource = value;
				}

			}
		}
		#endregion
	}
}
