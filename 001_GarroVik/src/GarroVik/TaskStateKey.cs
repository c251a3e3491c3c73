/*
 * Task state codes held as int constants numbered 1 to 13, plus two string source codes; the
 * struct has no instance fields, so its members are read as TaskStateKey.Name.
 */
namespace GarroVik
{
    public struct TaskStateKey
    {
        public const int Transmitting = 1;
        public const int Failure = 2;
        public const int Success = 3;
        public const int Connecting = 4;

        public const int Cancel = 5;

        public const int Waiting = 6;

        public const int WaitResults = 7;

        public const int WaitUserConfirm = 8;

        public const int RefusedAccept = 9;

        public const int SpaceInsufficient = 10;

        public const int CancelsSending = 11;

        public const int StatePlay = 12;

        public const int UnreadStatus = 13;

        /// <summary>
        /// These two source codes are string constants, not ints, so they belong to their own set
        /// and not to the numbered states above.
        /// </summary>
        public const string TransferFrom = "3"; //"云盘";

        public const string TransferSelf = "1"; // "远程传输";
    }
}
