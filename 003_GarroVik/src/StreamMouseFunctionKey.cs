/*
 * Gives navigation and function keys explicit codes; the FK, volume and LockScreen members match
 * MouseFunctionKey's values.
 */
namespace GarroVik
{
	public enum StreamMouseFunctionKey
	{
		Left = 21,
		Right = 22,
		Up = 19,
		Down = 20,
		Home = 3,
		End = 123,
		Menu = 82,
		Esc = 4,
		Enter = 66,
		/// <summary>
		/// Same value as Home, so the two cannot be told apart.
		/// </summary>
		Homepage = 3,
		TaskList = 187,
		FK_0 = 907,
		FK_1 = 908,
		FK_3 = 909,
		FK_4 = 11,
		FK_5 = 12,
		FK_6 = 13,
		FK_7 = 14,
		FK_8 = 15,
		FK_9 = 16,
		VoiceVolumn_Up = 24,
		VoiceVolumn_Down = 25,
		LockScreen = 26
	}
}
