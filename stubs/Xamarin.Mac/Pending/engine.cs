// Stand-in for Apple's frameworks (Xamarin.Mac): members the engine classes call, pending the lead's merge into the stand-in's files.
using System;
using Foundation;

namespace AVFoundation
{
	public partial class AVAudioPlayer
	{
		// Nothing plays, so nothing is ever playing and FinishedPlaying is never raised.
		public event EventHandler<AVStatusEventArgs> FinishedPlaying;

		public bool Playing { get { return false; } }

		public void Stop () { }
	}
}
