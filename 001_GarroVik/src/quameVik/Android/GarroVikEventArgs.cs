/*
 * Defines EventArgs types for UI events: line-height changes, native events or plain arguments,
 * window requests with a device and a load flag, boolean results, and software-update details.
 * Each type is a plain holder filled through constructors or setters.
 */
using System;
using AppKit;
using Foundation;

using GarroVik;

namespace quameVik.Android
{
	#region NumberOfLinesChange
	public class NumberOfLinesChangeArgs : EventArgs
	{
		private float mNewHeight;
		private float mOldHeight;

		public NumberOfLinesChangeArgs(float oldHeight, float newHeight)
		{
			NewHeight = newHeight;
			OldHeight = oldHeight;
		}

		public float NewHeight
		{
			set { mNewHeight = value; }
		}
		public float OldHeight
		{
			set { mOldHeight = value; }
		}
	}
	#endregion

	#region NSEventArgs

	public class tbNSEventArgs : EventArgs
	{
		private int mLastKeyCode;

		/// <summary>
		/// Each constructor sets one group of properties and leaves the others at their defaults.
		/// Cancel, for example, starts false and no constructor sets it.
		/// </summary>
		public tbNSEventArgs(NSEvent eventArg)
		{
			EventArg = eventArg;
		}
		public tbNSEventArgs(object eventArg)
		{
			Arg = eventArg;
		}

		public tbNSEventArgs(NSEvent eventArg, EventTypeEnum eventType)
		{
			EventArg = eventArg;
			EventType = eventType;
		}
		public tbNSEventArgs(float newHeight)
		{
			NewHeight = newHeight;
		}

		public tbNSEventArgs(int lastKeyCode)
		{
			LastKeyCode = lastKeyCode;
		}

		public object Arg
		{
			set;
			get;
		}

		public EventTypeEnum EventType
		{
			set;
			get;
		}

		public NSEvent EventArg
		{
			set;
			get;
		}

		public Boolean Cancel
		{
			set;
			get;
		}

		public float NewHeight
		{
			set;
			get;
		}

		public int LastKeyCode
		{
			set { mLastKeyCode = value; }
		}
	}

	#endregion


	#region AirWindowEventArgs
	public class ICWindowEventArgs : EventArgs
	{
		private int mTag;

		public ICWindowEventArgs()
		{

		}
		public ICWindowEventArgs(int tag, bool loadData)
		{
			this.Tag = tag;
			this.LoadData = loadData;
		}
		/// <summary>
		/// This single shared instance is mutable, so any property set on Empty is seen by every
		/// other user of it.
		/// </summary>
		public static readonly ICWindowEventArgs Empty = new ICWindowEventArgs();

		public AirDevice Device { set; get; }

		public int Tag
		{
			set { mTag = value; }
		}

		public Boolean LoadData
		{
			get;
			set;
		}

		public Boolean Downward
		{
			get;
			set;
		}
	}
	#endregion

	#region 布尔
	public class BooleanEventArgs : EventArgs
	{
		private String mTag;

		/// <summary>
		/// Tag starts as an empty string, not null.
		/// </summary>
		public BooleanEventArgs(Boolean value)
		{
			Tag = string.Empty;
			Result = value;
		}
		public Boolean Result
		{
			get;
			set;
		}

		public String Tag
		{
			set { mTag = value; }
		}
	}
	#endregion

	#region 更新
	/// <summary>
	/// No constructor argument fills anything here; the raiser sets each update detail through the
	/// setters.
	/// </summary>
	public class AirSoftUpdateArgs : EventArgs
	{
		private String mNewVersion;

		public AirSoftUpdateArgs()
		{

		}
		public String CurrentVersion
		{
			set;
			get;
		}

		public String NewVersion
		{
			set { mNewVersion = value; }
		}

		public String FileUrl
		{
			set;
			get;
		}

		public String UpdateLogUrl
		{
			set;
			get;
		}

		public String NavigateUrl
		{
			set;
			get;
		}

		public String HashCode
		{
			set;
			get;
		}

		public Int32 InnerVersion
		{
			get;
			set;
		}

		public Boolean CanIgnore
		{
			set;
			get;
		}

		public Boolean IsForce
		{
			set;
			get;
		}
	}
	#endregion
}
