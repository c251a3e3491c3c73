using System;
using GarroVik.JsonFramework;
namespace GarroVik 
{
    /// <summary>
    /// The outcome of a request to the phone. ErrorCode is set only when the api rejects the
    /// request. Code carries the normal result.
    /// </summary>
    public class ExecuteResult
    {
        /// <summary>
        /// Code
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// Message
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Value
        /// </summary>
        public Object Value { get; set; }

        /// <summary>
        /// When api rejects a request, it returns an error code. Otherwise it's null.
        /// </summary>
        public int? ErrorCode { get; set; }

        public JsonObject JsonObject { get; set; }

        /// <summary>
        /// Desired code
        /// </summary>
        public int ReturnCode
        {
            // The api error, when there is one, overrides Code. For example, ErrorCode 5 with Code
            // 1 gives 5.
            get
            {
                if (ErrorCode != null)
                    return ErrorCode.Value;
                else
                    return Code;
            }
        }

        /// <summary>
        /// Service code
        /// </summary>
        public int ServiceCode { get; set; }

        /// <summary>
        /// Whether no errors
        /// </summary>
        public bool NoError
        {
            get
            {
                return ErrorCode == null;
            }
        }

        /// <summary>
        /// Whether equal to ok
        /// </summary>
        public bool IsOk
        {
            // Success needs both no api error and Code 1. Code 0, the default, is never ok.
            get
            {
                return ErrorCode == null &&  Code == 1;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code">int type</param>
        /// <param name="message">string type</param>
        public ExecuteResult(int code,string message)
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

        public static ExecuteResult Empty
        {
            // A new instance on each read, so changes to one Empty never affect another.
            get { return new ExecuteResult(); }
        }

        public override string ToString()
        {
            if(Value == null)
            {
                return "";
            }else
            {
                return Value.ToString();
            }
        }

        /// <summary>
        /// Release reference
        /// </summary>
        public void Dispose()
        {
            if (this.Value != null)
            {
                this.Value = null;
            }
        }
    }
}
