/*
 * Actions numbered from Back at 1 to Screen_Off at 9.
 */
namespace GarroVik
{
	public enum PerformActionEnum
	{
		Back = 1,
		Home,
		Recent,
		Slid_Up,
		Slid_Down,
		Volumn_Up,
		Volumn_Down,
		Screen_On,
		Screen_Off
	}
}
