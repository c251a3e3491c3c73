/*
 * Event arguments carrying an error code, a message, an optional value and a device. The default
 * constructor sets code 0, an empty message and no value; the string overload stores the string as
 * Value.
 */
namespace GarroVik
{
    using System;

    public class ExecuteResultArgs : EventArgs
    {
        public long ErrorCode { get; set; }

        public string ErrorMsg { get; set; }

        public object Value { get; set; }

        public AirDevice Device { get; set; }

        public ExecuteResultArgs()
        {
            this.ErrorCode = 0;
            this.ErrorMsg = "";
            this.Value = null;
        }

        public ExecuteResultArgs(string value)
            : this()
        {
            this.Value = value;
        }
    }
}
