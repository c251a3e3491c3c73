/*
 * Corner bits 1, 2, 4 and 8 combine with bitwise OR; for example, both top corners give 3.
 */
namespace GarroVik
{
	public enum DrawCorner_Enum
	{
		Top_Left = 1,
		Top_Right = 2,
		Bottom_Left = 4,
		Bottom_Right = 8
	}
}
