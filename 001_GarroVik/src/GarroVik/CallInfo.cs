/*
 * Describes one call-log entry for display: caller details, an optional photo, call time,
 * duration, call type and a linked PhoneContact. Identity comes from Id alone.
 */
namespace GarroVik
{
	using AppKit;
	using System;

	public class CallInfo : IComparable<CallInfo>,IEquatable<CallInfo>
	{
		#region Fields

		string mId = string.Empty;

		string mName = string.Empty;

		string mPhoneNumber = string.Empty;

		bool mHasPhoto;

		NSImage mPhoto;

        #region Call extra data attributes

        string mCallShowDate = string.Empty;      // Friendly display call time

		/// <summary>
		/// CallDate and CallTimeSpan hold their MinValue until assigned.
		/// </summary>
		DateTime mCallDate = DateTime.MinValue;

		TimeSpan mCallTimeSpan = TimeSpan.MinValue;

		CallType mCallType;
        
        bool mblnIsReading; //Whether marked as read

        PhoneContact mPhoneContact;

        bool mIsBusy;

        #endregion

        #endregion

        #region Properties


        public bool IsReading
        {
            get { return mblnIsReading; }
            set { mblnIsReading = value; }
        }

        public string Id
        {
            get { return mId; }
            set { mId = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public string PhoneNumber
		{
			// A null assignment is turned into an empty string on the next read, so the getter
			// never returns null.
			get
			{	if(mPhoneNumber == null)
				{
					mPhoneNumber = "";
				}
				return mPhoneNumber;
			}
			set { mPhoneNumber = value; }
		}

		public bool HasPhoto
		{
			get { return mHasPhoto; }
			set { mHasPhoto = value; }
		}
        public bool IsBusy
        {
            get { return mIsBusy; }
            set { mIsBusy = value; }
        }

        public NSImage Photo
		{
			get { return mPhoto; }
			set { mPhoto = value; }
		}

		public string CallShowDate
		{
			get { return mCallShowDate; }
			set { mCallShowDate = value; }
		}

        public DateTime CallDate
        {
            get { return mCallDate; }
            set { mCallDate = value; }
        }

		public TimeSpan CallTimeSpan
		{
			get { return mCallTimeSpan; }
			set { mCallTimeSpan = value; }
		}

		public CallType CallType
		{
			get { return mCallType; }
			set { mCallType = value; }
		}

		public PhoneContact PhoneContact
		{
			get { return mPhoneContact; }
			set { mPhoneContact = value; }
		}

		#endregion

		#region Comparison
		/// <summary>
		/// Ordering uses string.CompareTo on Id, a culture-sensitive text comparison rather than a
		/// numeric one, so Id "10" sorts before "9".
		/// </summary>
		public int CompareTo(CallInfo other)
		{
			return this.Id.CompareTo(other.Id);
		}

		/// <summary>
		/// Only Id takes part, so two entries with the same Id are equal whatever their other
		/// fields hold.
		/// </summary>
		public bool Equals(CallInfo other)
		{
			return this.Id.Equals(other.Id);
		}

		/// <summary>
		/// Hashes the same field Equals compares, so equal entries hash alike; a null Id hashes to
		/// 0.
		/// </summary>
		public override int GetHashCode()
		{
			return mId == null ? 0 : mId.GetHashCode();
		}
		#endregion
	}
}
