// The kinds of the phone's contact fields, under the names that ContactTypeConverter uses.
// The numbers are the ones the phone sends for each kind.

namespace ax7Vdtcyma8N8kdFuCx
{
	// Website kind
	internal enum U0fZVEc2N2XxKePbhPL
	{
		CUSTOM = 0,
		HOMEPAGE = 1,
		BLOG = 2,
		PROFILE = 3,
		HOME = 4,
		WORK = 5,
		FTP = 6,
		OTHER = 7
	}
}
