namespace GarroVik
{
    public static class ContactDefine
    {
        /// <summary>
        /// The kind of a contact's item, which picks how its label type is read.
        /// </summary>
        public enum ItemKind
        {
            NamePhone,
            NameEmail,
            NameIm,
            NameDate,
            NameRelated,
            NameWebsite,
            NameNickname,
            NameNote,
            NameOrganization,
            NameAddress
        }
    }
}
