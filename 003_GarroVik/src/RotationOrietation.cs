/*
 * Orientation choices: Left 0, Right 1, Middle 2.
 */
namespace GarroVik
{
	public enum RotationOrietation
	{
		Left = 0,
		Right = 1,
		Middle = 2
	}
}
