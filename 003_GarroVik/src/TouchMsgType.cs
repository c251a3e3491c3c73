/*
 * Touch message fields numbered 1 to 6, with TouchKind first.
 */
namespace GarroVik {
	public enum TouchMsgType
	{
		TouchKind = 1,
		TouchId,
		TouchX,
		TouchY,
		TouchKeepCs,
		TouchPressure
	}
}
