/*
 * Language choices counted from zh_CN at 0, so ringtone_en_US is 4.
 */
namespace SeldeVia
{
    public enum LanguageType
    {
        zh_CN = 0,

        en_US,

        vi_VN,

        th_TH,

        ringtone_en_US,
    }
}
