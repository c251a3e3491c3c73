/*
 * Push service kind; None is zero, followed by GCM and Apns.
 */
namespace GarroVik
{
	public enum PushTypeEnum
	{
		None,
		GCM,
		Apns
	}
}
