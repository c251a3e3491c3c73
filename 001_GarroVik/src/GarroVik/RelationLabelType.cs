/*
 * Relation label codes: TYPE_CUSTOM is 0 and the rest run 1 to 14 in alphabetical order, unlike
 * LabelType, where Parent is 15.
 */
namespace GarroVik
{// <summary>
 /// Relation reslab转换
 /// </summary>
    internal enum RelationLabelType
    {
        TYPE_CUSTOM = 0,
        TYPE_ASSISTANT = 1,
        TYPE_BROTHER = 2,
        TYPE_CHILD = 3,
        TYPE_DOMESTIC_PARTNER = 4,
        TYPE_FATHER = 5,
        TYPE_FRIEND = 6,
        TYPE_MANAGER = 7,
        TYPE_MOTHER = 8,
        TYPE_PARENT = 9,
        TYPE_PARTNER = 10,
        TYPE_REFERRED_BY = 11,
        TYPE_RELATIVE = 12,
        TYPE_SISTER = 13,
        TYPE_SPOUSE = 14
    }
}
