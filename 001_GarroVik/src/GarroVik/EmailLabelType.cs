/*
 * Email label codes declared out of numeric order, so they must be matched by value.
 */
namespace GarroVik
{// <summary>
 /// Email reslab 
 /// </summary>
    enum EmailLabelType
    {
        TYPE_CUSTOM = 0,
        TYPE_HOME = 1,
        TYPE_MOBILE = 4,
        TYPE_OTHER = 3,
        TYPE_WORK = 2
    }
}
