/*
 * Holds the three outputs of a synchronous URL request (response body, error and response
 * metadata), each readable and writable through a property.
 */
using CoreFoundation;
using Foundation;

namespace GarroVik
{
	public struct SendSynchronousRequestResult
	{
		private NSData data;

		private NSError error;

		private NSUrlResponse urlResponse;

		public NSData Data
		{
			get
			{
				return this.data;
			}
			set
			{
				this.data = value;
			}
		}

		public NSError Error
		{
			get
			{
				return this.error;
			}
			set
			{
				this.error = value;
			}
		}

		public NSUrlResponse Response
		{
			get
			{
				return this.urlResponse;
			}
			set
			{
				this.urlResponse = value;
			}
		}
	}
}
