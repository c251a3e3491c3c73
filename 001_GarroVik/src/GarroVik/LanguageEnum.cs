/*
 * Language codes 0 to 9, in alphabetical order of the member names.
 */
namespace GarroVik
{
    public enum LanguageEnum
    {
        DE = 0,
        EN = 1,
        ES = 2,
        FR = 3,
        IT = 4,
        JP = 5,
        PT_BR = 6,
        RU = 7,
        zh_CN = 8,
        zh_TW = 9
    }
}
