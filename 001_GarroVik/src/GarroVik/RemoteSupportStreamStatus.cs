namespace GarroVik
{
    public enum RemoteSupportStreamStatus
    {
        /// <summary>
        /// ConnectFail is 0, so a default field reads as a failure.
        /// </summary>
        ConnectFail = 0,

        Connected = 1,

        /// <summary>
        /// Connecting covers every loading sub-state.
        /// </summary>
        Connecting = 2, // Loading状态包含 ready connecting connected reconnecting disconnected

        CancelConnect = 3,
    }
}
