/*
 * Lists nickname change outcomes, with None as the zero default.
 */
namespace GarroVik
{
	public enum ChangeNickResultEnum
	{
		None,
		Success,
		InvalidNickname
	}
}
