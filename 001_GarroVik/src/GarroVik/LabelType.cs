/*
 * Contact label kinds with implicit values, from Anniversary at 0 through PROFILE at 42. These
 * numbers differ from the codes in PhoneLabelType and RelationLabelType, so converting between
 * them needs an explicit mapping.
 */
namespace GarroVik
{// <summary>
 /// 整个联系人所有地方涉及到的类型，不包括保存格式
 /// </summary>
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
        /// <summary>
        /// None sits at 14 rather than 0, so a default LabelType value is Anniversary.
        /// </summary>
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
        PROFILE
    }
}
