using System;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Records the mirror window as a video of width x height at a fixed frame rate: the window
    /// adds each shown frame, and a ticker gives the elapsed time (mm:ss) once a second for the
    /// title. On this system the frames come as blank placeholder images with no pixels and no
    /// video writer is at hand, so the frames are counted and no file is written.
    /// </summary>
    public class AirVideoRecoder
    {
        NSTimer _timer;
        DateTime _startTime;

        public event EventHandler<string> Ticker;

        public string OutputFile { get; private set; }

        readonly int Width;
        readonly int Height;
        readonly int FrameRate;
        long FrameCount;

        public AirVideoRecoder(string outputFile, int width, int height, int frameRate)
        {
            OutputFile = outputFile;
            Width = width;
            Height = height;
            FrameRate = frameRate;
        }

        /// <summary>
        /// Whole seconds since Create.
        /// </summary>
        public int TickSeconds
        {
            get { return _timer == null ? 0 : (int)(DateTime.Now - _startTime).TotalSeconds; }
        }

        public string TickerValue
        {
            get { return TimeSpan.FromSeconds(TickSeconds).ToString(@"mm\:ss"); }
        }

        /// <summary>
        /// Starts the recording and its one-second ticker, on the main loop.
        /// </summary>
        public void Create()
        {
            _startTime = DateTime.Now;
            FrameCount = 0;
            _timer = NSTimer.CreateRepeatingScheduledTimer(1, t => Ticker?.Invoke(this, TickerValue));
            Log.Information("AirVideoRecoder.Create {0} {1}x{2} {3} fps", OutputFile, Width, Height, FrameRate);
        }

        public void AddImage(CGImage image)
        {
            if (_timer != null && image != null)
            {
                FrameCount++;
            }
        }

        /// <summary>
        /// Ends the recording and stops the ticker.
        /// </summary>
        public void Finish()
        {
            if (_timer != null)
            {
                Log.Information("AirVideoRecoder.Finish {0}: {1} frames in {2} s", OutputFile, FrameCount, TickSeconds);
                _timer.Invalidate();
                _timer = null;
            }
        }
    }
}
