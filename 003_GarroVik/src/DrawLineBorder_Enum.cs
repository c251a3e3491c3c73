/*
 * Border side bits; All is 0xF, covering every side, and AllLine is an alias of it.
 */
namespace GarroVik
{
	public enum DrawLineBorder_Enum
	{
		None = 0x0,
		Top = 0x1,
		Left = 0x2,
		Right = 0x4,
		Bottom = 0x8,
		All = 0xF,
		AllLine = All
	}
}
