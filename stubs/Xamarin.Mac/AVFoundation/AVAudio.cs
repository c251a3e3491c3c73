// Stand-in for Apple's frameworks (Xamarin.Mac): AVFoundation's audio player and recorder, capture-device permission and audio settings. This machine has no audio device here: nothing is played or recorded, and microphone access is not granted.
using System;
using AudioToolbox;
using Foundation;

namespace AVFoundation
{
	public enum AVAudioQuality : long
	{
		Min = 0,
		Low = 0x20,
		Medium = 0x40,
		High = 0x60,
		Max = 0x7F,
	}

	public enum AVAuthorizationStatus : long
	{
		NotDetermined,
		Restricted,
		Denied,
		Authorized,
	}

	public enum AVMediaType
	{
		Video,
		Audio,
	}

	public class AVStatusEventArgs : EventArgs
	{
		public AVStatusEventArgs (bool status) { Status = status; }

		public bool Status { get; private set; }
	}

	public partial class AudioSettings
	{
		public AudioFormatType? Format { get; set; }
		public double? SampleRate { get; set; }
		public int? NumberChannels { get; set; }
		public AVAudioQuality? AudioQuality { get; set; }
		public int? LinearPcmBitDepth { get; set; }
		public bool? LinearPcmFloat { get; set; }
	}

	public partial class AVCaptureDevice : NSObject
	{
		public static AVAuthorizationStatus GetAuthorizationStatus (AVMediaType mediaType) { return AVAuthorizationStatus.NotDetermined; }

		// Answers at once, not granted.
		public static void RequestAccessForMediaType (AVMediaType mediaType, Action<bool> completion) { completion (false); }
	}

	public partial class AVAudioPlayer : NSObject
	{
		AVAudioPlayer () { }

		public float Volume { get; set; } = 1;

		public static AVAudioPlayer FromUrl (NSUrl url) { return new AVAudioPlayer (); }

		public bool Play () { return false; }

		// Nothing plays, so nothing is ever playing and FinishedPlaying is never raised.
		public event EventHandler<AVStatusEventArgs> FinishedPlaying;

		public bool Playing { get { return false; } }

		public void Stop () { }
	}

	public partial class AVAudioRecorder : NSObject
	{
		AVAudioRecorder () { }

		public event EventHandler<AVStatusEventArgs> FinishedRecording;

		public bool MeteringEnabled { get; set; }
		public bool Recording { get { return false; } }
		public double currentTime { get { return 0; } }

		public static AVAudioRecorder Create (NSUrl url, AudioSettings settings, out NSError error)
		{
			error = null;
			return new AVAudioRecorder ();
		}

		public bool PrepareToRecord () { return false; }
		public bool Record () { return false; }
		public bool RecordFor (double duration) { return false; }
		public void Stop () { }
	}
}
