// The kinds of the phone's contact fields, under the names that ContactTypeConverter uses.
// The numbers are the ones the phone sends for each kind.

namespace M75QCAcIsNAqbPPuwtd
{
	// Relation kind
	internal enum dch9aJcOp1Jj9FcqjtH
	{
		CUSTOM = 0,
		ASSISTANT = 1,
		BROTHER = 2,
		CHILD = 3,
		DOMESTIC_PARTNER = 4,
		FATHER = 5,
		FRIEND = 6,
		MANAGER = 7,
		MOTHER = 8,
		PARENT = 9,
		PARTNER = 10,
		REFERRED_BY = 11,
		RELATIVE = 12,
		SISTER = 13,
		SPOUSE = 14
	}
}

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
