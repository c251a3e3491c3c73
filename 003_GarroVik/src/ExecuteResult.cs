/*
 * Carries an operation result: a code, message, optional error code, payload and JSON object.
 * ReturnCode prefers ErrorCode over Code; for example, ErrorCode 5 with Code 0 returns 5. IsOk
 * requires no ErrorCode and Code equal to ResultCode.Success, while NoError checks only ErrorCode.
 * ExecuteResultArgs packs an error code, message, value and device into EventArgs for event
 * handlers.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class ExecuteResult
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public object Value { get; set; }
        public int? ErrorCode { get; set; }
        public JsonObject JsonObject { get; set; }
        public int ReturnCode
        {
            get
            {
                if (ErrorCode != null)
                    return ErrorCode.Value;
                else
                    return this.Code;
            }
        }
        public int ServiceCode { get; set; }
        public bool NoError { get { return ErrorCode == null; } }
        public bool IsOk { get { return ErrorCode == null && Code == ResultCode.Success; } }
        public ExecuteResult(int code, string message)
        {
            this.Code = code;
            this.Message = message;
            this.Value = null;
        }

        public ExecuteResult()
        {
            this.Code = 0;
            this.Message = "";
            this.Value = null;

        }

        /// <summary>
        /// Builds a new instance on every read, so callers that change the returned result never
        /// affect each other.
        /// </summary>
        public static ExecuteResult Empty
        {
            get { return new ExecuteResult(); }
        }

        /// <summary>
        /// No result yet: an empty one, as Empty gives.
        /// </summary>
        public static ExecuteResult None
        {
            get { return Empty; }
        }

        public override string ToString()
        {
            // An empty string stands in for a missing Value, so callers get text without a null
            // check.
            if (Value == null) return "";
            else return Value.ToString();
        }

        /// <summary>
        /// Clears only the Value reference; the code, message and error fields are kept.
        /// </summary>
        public void Dispose()
        {
            this.Value = null;
        }
    }

    public class ExecuteResultArgs : EventArgs
    {
        public long ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
        public object Value { get; set; }
        public AirDevice Device { get; set; }


        public ExecuteResultArgs()
        {
            ErrorCode = 0;
            ErrorMsg = "";
            Value = null;
        }

        public ExecuteResultArgs(string value)
            : this()
        {
            this.Value = value;
        }

    }
}
