/*
 * Gesture kinds start at 1, so a zero value matches no member.
 */
namespace GarroVik
{
	public enum GestureTypeEnum
	{
		Click = 1,
		LongClick,
		LeftScroll,
		RightScroll,
		UpScroll,
		DownScroll
	}
}
