// Stand-in for Apple's frameworks (Xamarin.Mac): AudioUnit. This machine has no audio input device here, so the current input device is 0 (none).
namespace AudioUnit
{
	public partial class AudioUnit
	{
		public static uint GetCurrentInputDevice () { return 0; }
	}
}
