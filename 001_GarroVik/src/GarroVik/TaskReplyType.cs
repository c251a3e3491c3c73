
/*
 * Reply codes for a task: failures have negative values, zero is Fail, and positive values mark
 * progress or outcome.
 */
namespace GarroVik
{
    public enum TaskReplyType
    {
        NotRemoteAccess = -5,
        NotPermissions = -4,
        DeviceNotExists = -2,
        NotEnoughSpace = -1,
        Fail = 0,
        Success = 1,
        Verifying = 2,
        Cancelled = 3,
        Allows = 4,
        Rejected = -3,
        /// <summary>
        /// Rejects is an alias of Rejected, so both names are -3 and compare equal.
        /// </summary>
        Rejects = Rejected
    }
}
