/*
 * Keys for shared common texts; each constant's value repeats its member name, for example
 * Common_OK holds "Common_OK", so a key is stable only as long as that string is.
 */
namespace GarroVik
{
    /// <summary>
    /// A struct holding only const strings, so members are read as ResourceStringKey.Common_OK
    /// without creating an instance.
    /// </summary>
    public struct ResourceStringKey
    {
        public const string Common_Abort = "Common_Abort";

        public const string Common_Accept = "Common_Accept";

        public const string Common_Yes = "Common_Yes";

        //Cancel
        public const string Common_Cancel = "Common_Cancel";

        //Delete
        public const string Common_Delete = "Common_Delete";

        //OK
        public const string Common_OK = "Common_OK";

        //Save
        public const string Common_Save = "Common_Save";

        //Retry
        public const string Common_Retry = "Common_Retry";

        //Know
        public const string Common_Known = "Common_Known";

        //Close
        public const string Common_Close = "Common_Close";

        //Error
        public const string Common_Error = "Common_Error";

        //Unknown
        public const string Common_Unknown = "Common_Unknown";

        //No
        public const string Common_No = "Common_No";
    }
}
