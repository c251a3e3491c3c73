/*
 * Menu bar tabs: Transfer is 0 and Notification is 1.
 */
namespace GarroVik
{
	public enum MenubarTabItemEnum
	{
		Transfer = 0,
		Notification = 1
	}
}
