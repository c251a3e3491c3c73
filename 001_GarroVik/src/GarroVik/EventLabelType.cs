/*
 * Event label codes 0 to 3, declared out of numeric order.
 */
namespace GarroVik
{// <summary>
 /// Event里面res的对照表
 /// </summary>
    enum EventLabelType
    {
        TYPE_CUSTOM = 0,
        TYPE_ANNIVERSARY = 1,
        TYPE_BIRTHDAY = 3,
        TYPE_OTHER = 2
    }
}
