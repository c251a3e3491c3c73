// Stand-in for Apple's frameworks (Xamarin.Mac): AudioToolbox's audio format identifiers.
namespace AudioToolbox
{
	public enum AudioFormatType : uint
	{
		LinearPCM = 0x6c70636d,
		MPEG4AAC = 0x61616320,
	}
}
