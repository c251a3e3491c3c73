/*
 * Event argument classes for the macOS UI carry data from AppKit controls to their handlers: text
 * line or height changes, table selection and row hover, raw NSEvent or notification wrappers, and
 * mouse input. Several classes expose a Cancel flag that starts false and is settable by handlers.
 * Constructors fill only the members they take; every other property keeps its default.
 * AirMouseEventArgs also turns its mouse event type into a touch phase on each read.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using System.Drawing;

namespace GarroVik
{
	/// <summary>
	/// The two constructor pairs are alternatives: the int pair fills only the line counts, and the
	/// float pair fills only the heights, leaving the other two values at zero.
	/// </summary>
	public class NumberOfLinesChangeArgs : EventArgs
	{
		public NumberOfLinesChangeArgs(int newLines, int oldLines)
		{
			this.NewLines = newLines;
			this.OldLines = oldLines;
		}

        /// <summary>
        /// Here the old value comes first, the reverse of the int constructor. So (3f, 5f) gives
        /// OldHeight 3 and NewHeight 5.
        /// </summary>
        public NumberOfLinesChangeArgs(float oldHeight, float newHeight)
        {
            this.NewHeight = newHeight;
            this.OldHeight = oldHeight;
        }

        public int NewLines { get; set; }
		public int OldLines { get; set; }
        public float NewHeight { get; set; }
        public float OldHeight { get; set; }
    }

	public class SelectionShouldChangeEventArg : EventArgs
	{
		public bool Cancel { get; set; }
		public bool IsGroup { get; set; }
		public nint SelectedColumn { get; set; }
		public NSIndexSet SelectedRowIndexs { get; set; }

		public SelectionShouldChangeEventArg(nint column, NSIndexSet selectedIndexs):this()
		{
			this.SelectedColumn = column;
			this.SelectedRowIndexs = selectedIndexs;
		}

		/// <summary>
		/// Every other constructor chains here, so the row-based overloads leave SelectedColumn at
		/// -1 and SelectedRowIndexs null.
		/// </summary>
		public SelectionShouldChangeEventArg()
		{
			this.Cancel = false;
			this.SelectedColumn = -1;
			this.SelectedRowIndexs = null;
		}

		public int OldSelectedRow { get; set; }
		public int NewSelectedRow { get; set; }

		/// <summary>
		/// Only the row pair is set; IsGroup stays false.
		/// </summary>
		public SelectionShouldChangeEventArg(int oldSelectedRow, int newSelectedRow):this()
		{
			this.OldSelectedRow = oldSelectedRow;
			this.NewSelectedRow = newSelectedRow;
		}

		public SelectionShouldChangeEventArg(int oldSelectedRow, int newSelectedRow, bool isGroup):this()
		{
			this.OldSelectedRow = oldSelectedRow;
			this.NewSelectedRow = newSelectedRow;
			this.IsGroup = isGroup;
		}
	}

	public class RowViewHiddenEventArg : EventArgs
	{
		public bool Hidden { get; set; }
		public string Identify { get; set; }
		public TableRowMouseHoverEnum MouseHoverState { get; set; }
		public bool IsMouseIn { get; set; }
		public int Row { get; set; }

        /// <summary>
        /// Identify stays null and Row stays 0 until the caller sets them.
        /// </summary>
        public RowViewHiddenEventArg()
        {
            this.Hidden = false;
        }

		public RowViewHiddenEventArg(bool hidden, string identify, bool isMouseIn, TableRowMouseHoverEnum mouseHoverState, int row)
        {
			this.Hidden = hidden;
			this.Identify = identify;
			this.IsMouseIn = isMouseIn;
			this.Row = row;
            this.MouseHoverState = mouseHoverState;
		}
	}

	public class ShouldSelectRowEventArg : EventArgs
	{
		public NSNotification Notification{ get; set; }
		public bool Cancel{ get; set; }
		public bool IsGroup { get; set; }
		public int OldSelectedRow { get; set; }
		public int NewSelectedRow { get; set; }

        public ShouldSelectRowEventArg()
        { 
        }

        public ShouldSelectRowEventArg(NSNotification notification)
		{
			this.Notification = notification;
		}

		/// <summary>
		/// The explicit (int) casts narrow nint indices; in the default unchecked context a value
		/// beyond Int32 range would wrap rather than throw.
		/// </summary>
		public ShouldSelectRowEventArg(NSNotification notification, nint oldSelectedRow, nint newSelectedRow)
		{
			this.Notification = notification;
			this.OldSelectedRow = (int)oldSelectedRow;
			this.NewSelectedRow = (int)newSelectedRow;
		}

		/// <summary>
		/// Chains to the empty constructor, so Notification stays null.
		/// </summary>
		public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow):this()
		{
			this.OldSelectedRow = (int)oldSelectedRow;
			this.NewSelectedRow = (int)newSelectedRow;
		}

		public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow, bool isGroup):this()
		{
			this.OldSelectedRow = (int)oldSelectedRow;
			this.NewSelectedRow = (int)newSelectedRow;
			this.IsGroup = isGroup;
		}
	}

	/// <summary>
	/// Each constructor fills one or two members, so a handler must know which overload produced
	/// the instance before reading Arg, EventArg, Notification, NewHeight or LastKeyCode.
	/// </summary>
	public class tbNSEventArgs : EventArgs
	{
        public object Arg { get; set; }
        public object Value { get; set; }
		public EventTypeEnum EventType{ get; set; }
		public NSEvent EventArg { get; set; }
        public bool Cancel { get; set; } = false;
        public CGRect NewFrame { get; set; }
        public float NewHeight { get; set; }
        public int LastKeyCode { get; set; }
        public NSNotification Notification { get; set; }

        public tbNSEventArgs(NSEvent eventArg)
		{
			this.EventArg = eventArg;
		}

        /// <summary>
        /// Overloads are picked by static type: an NSEvent passed through an object-typed variable
        /// lands in Arg, not EventArg.
        /// </summary>
        public tbNSEventArgs(object eventArg)
        {
            this.Arg = eventArg;
        }

        public tbNSEventArgs(NSEvent eventArg, EventTypeEnum eventType):this(eventArg)
		{
			this.EventType = eventType;
		}

        public tbNSEventArgs(NSNotification notification, EventTypeEnum eventType)
		{
            this.Notification = notification;
			this.EventType = eventType;
        }

        /// <summary>
        /// An integer literal binds to the int overload and sets LastKeyCode. A height must be
        /// passed as a float, such as 20f.
        /// </summary>
        public tbNSEventArgs(float newHeight)
        {
            NewHeight = newHeight;
        }
        
        public tbNSEventArgs(int lastKeyCode)
        {
            this.LastKeyCode = lastKeyCode;
        }
	}

	public class ActionViewEventArgs : EventArgs
	{
        public RotationOrietation Orietation
        {
            get;
            set;
        }
		public NSEvent theEvent { get; set; }
		public MouseEventTypeEnum MouseEventType { get; set; }

        public CGPoint Point { get; set; }
        
        /// <summary>
        /// The other constructors chain here, so Orietation is Left unless a caller changes it
        /// afterwards.
        /// </summary>
        public ActionViewEventArgs()
        {
            this.Orietation = RotationOrietation.Left;
            this.theEvent = null;
        }

        public ActionViewEventArgs(NSEvent e, MouseEventTypeEnum eventType):this()
        {
            this.theEvent = e;
            this.MouseEventType = eventType;
        }

        public ActionViewEventArgs(CGPoint point, MouseEventTypeEnum eventType):this()
        {
            this.Point = point;
            this.MouseEventType = eventType;
        }
	}

    public class AirMouseEventArgs : EventArgs
    {
        public MouseEventTypeEnum MouseEventType { get; set; }

        public MouseTypeEnum MouseType { get; set; }

        public CGPoint Location { get; set; }

        public CGPoint OtherLocation { get; set; }

        public bool HasOtherPoint { get; set; }

        public bool IsScrollWhell { get; set; }
        
        public int CrossTime { get; set; }

        /// <summary>
        /// Computed on each read from MouseEventType: MouseDown gives Press, MouseMove gives
        /// Update, and MouseUp and any other value give Release.
        /// </summary>
        public TouchEventType TouchType
        {
            get
            { 
                switch (MouseEventType)
                {
                    case MouseEventTypeEnum.MouseDown:
                        return TouchEventType.Press;

                    case MouseEventTypeEnum.MouseMove:
                        return TouchEventType.Update;

                    case MouseEventTypeEnum.MouseUp:
                        return TouchEventType.Release;

                    default:
                        return TouchEventType.Release;
                }
            }
        }
        /// <summary>
        /// The second argument sets MouseEventType, not MouseType, which keeps its default.
        /// CrossTime starts at -1 rather than 0.
        /// </summary>
        public AirMouseEventArgs(CGPoint location, MouseEventTypeEnum mouseType)
        {
            Location = location;
            MouseEventType = mouseType;
            CrossTime = -1;
        }
    }
}
