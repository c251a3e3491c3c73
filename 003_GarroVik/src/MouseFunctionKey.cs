/*
 * Numbers navigation and function keys; Left through Enter take the ordinals 0 to 8.
 */
namespace GarroVik
{
	public enum MouseFunctionKey
	{
		Left,
		Right,
		Up,
		Down,
		Home,
		End,
		Menu,
		Esc,
		Enter,
		Homepage=9,
		TaskList=10,
		Tab=11,
		ChangeLine=12,
		Delete=13,
		FK_0 = 907,
		FK_1 = 908,
		FK_3 = 909,
		/// <summary>
		/// FK_4 to FK_6 share the values 11 to 13 with Tab, ChangeLine and Delete.
		/// </summary>
		FK_4 = 11,
		FK_5 = 12,
		FK_6 = 13,
		FK_7 = 14,
		FK_8 = 15,
		FK_9 = 16,
		VoiceVolumn_Up=24,
		VoiceVolumn_Down=25,
		LockScreen=26
	}
}
