/*
 * Error and result codes grouped by numeric range, with None at 0 and Success at 1.
 */
namespace GarroVik
{
    // Define error code
    public enum AirErrorCode
    {
        None,
        Success = 1,
        Signin = -1100000,
        /// <summary>
        /// Each unassigned member counts up from the one before it, so SignInOtherException is
        /// -1120000 and UserAccountDontMatch is -1119999.
        /// </summary>
        UserNameOrPwdError = -1120001,
        SignInOtherException,
        UserAccountDontMatch,
        GetSession = -1120005,
        RecvWrongPushMsg = -1210001,
        GetPushAddress,
        ConnectPushSocket,
        PushSocketClosedOnLogin,
        PushSocketClosedOnReconnect,
        Knockout = -10210000,
        KnockoutByMyself,
        UnbindByWeb,
        ViolationsAccount,
        SMSManageSendSMS = -50000,
        SMSNotifySendSMS = -51000,
        SMSSendSMSSucceed = -52000,
        SendEmailSuccess = -71000,
        UnSet = -9999999
    }
}
