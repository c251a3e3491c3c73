/*
 * Reports why a VNC socket closed: whether it timed out and an error code, both set by the
 * constructor.
 */
namespace GarroVik
{
	using System;

	public class CloseVncSocketArgs : EventArgs
	{
		private bool isTimeout;

		private int errorCode;

		public bool IsTimeout
		{
			get
			{
				return this.isTimeout;
			}

			set
			{
				this.isTimeout = value;
			}
		}

		public int ErrorCode
		{
			get
			{
				return this.errorCode;
			}

			set
			{
				this.errorCode = value;
			}
		}

		public CloseVncSocketArgs(bool isTimeout, int errorCode)
		{
			this.IsTimeout = isTimeout;
			this.ErrorCode = errorCode;
		}
	}
}
