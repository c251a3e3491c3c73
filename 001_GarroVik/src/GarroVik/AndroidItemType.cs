/*
 * Kinds of contact data item, numbered in hex from 0x0 for Email to 0xe for Website, giving
 * fifteen values in a row.
 */
namespace GarroVik
{
    enum AndroidItemType
    {
        Email = 0x0,
        //Event行程
        Event = 0x1,
        GroupMember = 0x2,
        Identity = 0x3,
        IM = 0x4,
        NickName = 0x5,
        Note = 0x6,
        Organization = 0x7,
        Phone = 0x8,
        Photo = 0x9,
        /// <summary>
        /// 0xa is 10, so Relation follows Photo at 9 with no gap.
        /// </summary>
        Relation = 0xa,
        SipAddress = 0xb,
        StructuredName = 0xc,
        StructuredPostal = 0xd,
        Website = 0xe
    }
}
