/*
 * Holds the outcome of an HTTP call: a status code plus either the response text or an exception.
 */
using System;
using System.Net;

namespace Qiniu
{
    public class CallRet : EventArgs
    {
        public CallRet(HttpStatusCode statusCode, string response)
        {
            StatusCode = statusCode;
            Response = response;
        }

        /// <summary>
        /// Response stays null with this constructor, and the one above leaves Exception null.
        /// </summary>
        public CallRet(HttpStatusCode statusCode, Exception e)
        {
            StatusCode = statusCode;
            Exception = e;
        }

        public CallRet(CallRet ret)
        {
            StatusCode = ret.StatusCode;
            Exception = ret.Exception;
            Response = ret.Response;
        }

        public HttpStatusCode StatusCode { get; protected set; }
        public Exception Exception { get; protected set; }
        public string Response { get; protected set; }
        public bool OK
        {
            get
            {
                // Integer division keeps the hundreds digit, so 204 / 100 = 2 is OK and 302 / 100
                // = 3 is not.
                return ((int)StatusCode / 100) == 2;
            }
        }
    }
}
