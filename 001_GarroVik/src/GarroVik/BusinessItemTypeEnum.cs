/*
 * Category values for business items: item, classify, groups and device.
 */
namespace GarroVik
{
    public enum BusinessItemTypeEnum
    {
        Item,
        Classify,
        Groups,
        Device
    }
}
