/*
 * Lists record change kinds; the default value is Add, because None is 4.
 */
namespace GarroVik
{
	public enum ChangeType
	{
		Add,
		Mod,
		Del,
		Backup,
		None,
	}
}
