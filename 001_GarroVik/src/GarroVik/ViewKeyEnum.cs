
/*
 * Keys for the main views, numbered 1 to 4, with None as zero.
 */
namespace GarroVik
{
	public enum ViewKeyEnum
	{
		None = 0,
		CallRecord = 1,
		FileTrans = 2,
		SMSRecord = 3,
		Contact =4,
	}
}
