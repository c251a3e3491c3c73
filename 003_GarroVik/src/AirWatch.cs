using System;
using System.Collections.Generic;
using System.Threading;

namespace GarroVik
{
	/// <summary>
	/// Times one operation and lets other threads block until Finish, Cancel or the next Start sets
	/// the event, or a timeout ends the wait.
	/// </summary>
	public class AirWatch
	{
		private DateTime mStart;
		private DateTime mEnd;
		private double mElapsedMilliseconds;
		private double mTotalSeconds;
		private int mTimeout;
		private int mWaitCount;
		private int mMaxWaitCount;
		private ManualResetEvent mEvent;
		private AirDevice mDev;
		string mName;
        public bool IsStarted;
        private static Dictionary<string, ManualResetEvent> msGlobalWaitEvents;
        private static readonly object msWaitLock = new object();
        public AirWatch()
        {
            mStart = DateTime.UtcNow;
            mEnd = DateTime.UtcNow;
            mTimeout = 15000;
            mMaxWaitCount = 1;
            mName = "";
		}
        public AirWatch(string name)
        {
            mStart = DateTime.UtcNow;
            mEnd = DateTime.UtcNow;
            mTimeout = 15000;
            mMaxWaitCount = 1;
            mName = "";
            mName = name;
		}
		public AirWatch(AirDevice dev)
		{
			mStart = DateTime.UtcNow;
			mEnd = DateTime.UtcNow;
			mTimeout = 15000;
			mMaxWaitCount = 1;
			mName = "";
			mName = dev.Name;
			mDev = dev;
		}
        /// <summary>
        /// Blocks the calling thread for up to timer seconds, e.g. 5 gives 5000 ms, unless StopWait
        /// is called with the same key. A second call with a key already in use replaces its event,
        /// so an earlier waiter on that key can then only time out.
        /// </summary>
        public static void StartWait(int timer, string key)
		{
            ManualResetEvent waitEvent = new ManualResetEvent(false);
            lock (msWaitLock)
            {
			if (msGlobalWaitEvents == null)
            {
                msGlobalWaitEvents = new Dictionary<string, ManualResetEvent>();
            }
            msGlobalWaitEvents[key] = waitEvent;
            }
            waitEvent.Reset();
            waitEvent.WaitOne(timer * 1000);
		}
        public static void StopWait(string key)
		{
            lock (msWaitLock)
            {
			if (msGlobalWaitEvents == null)
            {
                msGlobalWaitEvents = new Dictionary<string, ManualResetEvent>();
            }
            if (msGlobalWaitEvents.ContainsKey(key))
            {
                msGlobalWaitEvents[key].Set();
                msGlobalWaitEvents.Remove(key);
			}
            }
		}
		/// <summary>
		/// Sets the previous event first so a thread still waiting on the last run is released
		/// before the event is replaced.
		/// </summary>
		public bool Start()
		{
            if (mEvent != null)
                mEvent.Set();
			mEvent = null;
			mWaitCount = 0;
			mElapsedMilliseconds = 0;
			mTotalSeconds = 0;
			mStart = DateTime.UtcNow;
			mEvent = new ManualResetEvent(false);
			IsStarted = true;
            return true;
		}
		/// <summary>
		/// Elapsed values are only updated here; until then ElapsedMilliseconds and TotalSeconds
		/// keep their previous values.
		/// </summary>
		public void Finish()
		{
            IsStarted = false;
            mEnd = DateTime.UtcNow;
            mElapsedMilliseconds = (mEnd - mStart).TotalMilliseconds;
            mTotalSeconds = (mEnd - mStart).TotalSeconds;
            StopWatch();
		}
		public DateTime FinishTime
		{
			get {return mEnd;}
		}
        public DateTime StartTime
		{
			get {return mStart;}
		}
		public string Name
		{
			get {return mName;}
		}
		public double CurrentSeconds
		{
			get {return (DateTime.UtcNow - mStart).TotalSeconds;}
		}
		public double CurrentMilliseconds
		{
			get {return  (DateTime.UtcNow - mStart).TotalMilliseconds;}
		}
		public Int64 StartUnixMilliseconds()
		{
			return DateTimeHelper.ToUnixMilliseconds(mStart);
		}
		public Int64 EndUnixMilliseconds()
		{
			return DateTimeHelper.ToUnixMilliseconds(mEnd);
		}
		public Int64 StartUnixSeconds()
		{
			return DateTimeHelper.ToUnixSeconds(mStart);
		}
		public Int64 EndUnixSeconds()
		{
            return DateTimeHelper.ToUnixSeconds(mEnd);
		}
		/// <summary>
		/// Reading this restarts the clock: it returns milliseconds since the last read or Start,
		/// so two reads 200 ms apart give about 200.
		/// </summary>
		public double Timing
		{
			get
			{
				var seconds = (DateTime.UtcNow - mStart).TotalMilliseconds;
				mStart = DateTime.UtcNow;
				return seconds;
			}
		}
		/// <summary>
		/// No timeout. After Finish or Cancel the event is null, so this waits on a fresh unset
		/// event until the next Start, Finish or Cancel.
		/// </summary>
		public void Wait()
		{
			ManualResetEvent waitEvent = mEvent;
			if (waitEvent == null)
			{
                waitEvent = new ManualResetEvent(false);
                mEvent = waitEvent;
			}
            waitEvent.WaitOne();
		}
		public void Wait(int seconds)
		{
			mTimeout = seconds * 1000;
			ManualResetEvent waitEvent = mEvent;
			if (waitEvent == null)
			{
				waitEvent = new ManualResetEvent(false);
				mEvent = waitEvent;
			}
			waitEvent.WaitOne(mTimeout);
		}
		public void Cancel()
		{
			StopWatch();
		}
		/// <summary>
		/// Waits up to mTimeout, which is the last value passed to Wait(seconds), or 15000 ms by
		/// default.
		/// </summary>
		public void Continues()
		{
			mWaitCount++;
			ManualResetEvent waitEvent = mEvent;
			if (waitEvent == null)
			{
				waitEvent = new ManualResetEvent(false);
				mEvent = waitEvent;
			}
            waitEvent.Reset();
			waitEvent.WaitOne(mTimeout);
		}
		void StopWatch()
		{
			if (mEvent != null)
                mEvent.Set();
            mEvent = null;
		}
		public int WaitCount
		{
			get {return mWaitCount;}
		}
		public void Reset()
		{
            Log.Debug("isth-[Watch-Right Reset] wait count = {0}", mWaitCount);
			mWaitCount = 0;
            // Sets the limit to 2, while the constructors start it at 1.
            mMaxWaitCount = 2;
		}
		public int MaxWaitCount
		{
			get {return mMaxWaitCount;}
		}
		public double ElapsedMilliseconds
		{
			get {return mElapsedMilliseconds;}
		}
		public double TotalSeconds
		{
			get {return mTotalSeconds;}
		}
	}
}
