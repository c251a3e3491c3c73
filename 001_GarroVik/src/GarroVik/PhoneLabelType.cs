/*
 * Phone label codes 0 to 20, each used exactly once, declared alphabetically rather than by value.
 * They must be mapped by number; for example, TYPE_HOME is 1 while LabelType.Home is 5.
 */
namespace GarroVik
{// <summary>
 /// phone str保存备用。tpye的对照图
 /// </summary>
    internal enum PhoneLabelType
    {
        TYPE_ASSISTANT = 19,
        TYPE_CALLBACK = 8,
        TYPE_CAR = 9,
        TYPE_COMPANY_MAIN = 10,
        TYPE_CUSTOM = 0,
        TYPE_FAX_HOME = 5,
        TYPE_FAX_WORK = 4,
        TYPE_HOME = 1,
        TYPE_ISDN = 11,
        TYPE_MAIN = 12,
        TYPE_MMS = 20,
        TYPE_MOBILE = 2,
        TYPE_OTHER = 7,
        TYPE_OTHER_FAX = 13,
        TYPE_PAGER = 6,
        TYPE_RADIO = 14,
        TYPE_TELEX = 15,
        TYPE_TTY_TDD = 16,
        TYPE_WORK = 3,
        TYPE_WORK_MOBILE = 17,
        TYPE_WORK_PAGER = 18
    }
}
