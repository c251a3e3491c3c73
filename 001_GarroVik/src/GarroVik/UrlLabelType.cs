/*
 * Internal URL label kinds with values 0 to 7, declared out of numeric order.
 */
namespace GarroVik
{
	internal enum UrlLabelType
	{
		TYPE_CUSTOM = 0,
		TYPE_BLOG = 2,
		TYPE_FTP = 6,
		TYPE_HOME = 4,
		TYPE_HOMEPAGE = 1,
		TYPE_OTHER = 7,
		TYPE_PROFILE = 3,
		TYPE_WORK = 5,
	}
}
