/*
 * Numbers screen rotations 0 to 3; ROTATION_0 is an alias of Normal, and Unknown is -1.
 */
namespace GarroVik
{
	// Screen rotation enum
	// https://developer.android.com/reference/android/view/Surface.html
	public enum ScreenRotationEnum
	{
		Normal = 0,
		Left = 1,
		Bottom = 2,
		Right = 3,
		ROTATION_0 = Normal,
		Unknown = -1
	}
}
