/*
 * Lists contact field labels numbered from 0 in declaration order. The values are implicit, so
 * inserting a member shifts every later value, which matters wherever the numbers are stored.
 */
namespace GarroVik
{
	public enum LabelType
	{
		Anniversary,
		Birthday,
		Mobile,
		iPhone,
		HomePage,
		Home,
		Work,
		Main,
		HomeFax,
		WorkFax,
		Pager,
		Other,
		Custom,
		Note,
		None,
		Parent,
		Brother,
		Sister,
		Mother,
		Father,
		Child,
		Friend,
		Spouse,
		Partner,
		Assistant,
		Manager,
		DOMESTIC_PARTNER,
		REFERRED_BY,
		RELATIVE,
		COMPANY_MAIN,
		CALLBACK,
		CAR,
		ISDN,
		MMS,
		OTHER_FAX,
		RADIO,
		TELEX,
		TTY_TDD,
		WORK_MOBILE,
		WORK_PAGER,
		BLOG,
		FTP,
		PROFILE,
	}
}
