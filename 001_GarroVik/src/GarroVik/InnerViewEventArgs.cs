/*
 * Event argument classes pass data between inner views and windows. One carries a bool result with
 * an optional tag. The other carries a tag, a device, activation and direction flags, or an
 * AirEventArgs it wraps and copies DeviceCount from.
 */
using System;
namespace GarroVik
{
    public class BooleanEventArgs : EventArgs
    {
        public bool Result { get; set; }
        public string Tag { get; set; }
        
        /// <summary>
        /// Tag is set to an empty string, not null, so a handler can compare it without a null
        /// check.
        /// </summary>
        public BooleanEventArgs(bool value)
        {
            Tag = "";
            Result = value;
        }
        
        public BooleanEventArgs(bool value, string tag)
        {
            Tag = tag;
            Result = value;
        }
    }

    public class ICWindowEventArgs : EventArgs
    {
        public int Tag { get; set; }
        public AirDevice Device { get; set; }
        public bool IsActivated { get; set; }
        
        //bool
        public bool Downward { get; set; }
        public bool IsFirstLoad { get; set; }

        //Event
        public AirEventArgs AirEventArgs { get; set; }
        
        //int
        public int DeviceCount { get; set; }

        //enum
        public ViewKeyEnum RefreshView { get; set; }

        /// <summary>
        /// One shared instance; its properties are settable, so writing to Empty changes it for
        /// every reader.
        /// </summary>
        public static readonly ICWindowEventArgs Empty = new ICWindowEventArgs();

        public ICWindowEventArgs()
        { 
        }

        /// <summary>
        /// DeviceCount is copied once from e and does not follow later changes to it. A null e
        /// throws NullReferenceException here.
        /// </summary>
        public ICWindowEventArgs(AirEventArgs e)
        {
            this.AirEventArgs = e;
            this.DeviceCount = e.DeviceCount;
        }

        public ICWindowEventArgs(bool downward)
        {
            this.Downward = downward;
        }

        public ICWindowEventArgs(int tag, bool isActivated)
        {
            this.Tag = tag;
            this.IsActivated = isActivated;
        }

        public ICWindowEventArgs(int tag)
        {
            this.Tag = tag;
        }

        public ICWindowEventArgs(int tag, AirDevice device)
        {
            this.Tag = tag;
            this.Device = device;
        }

        /// <summary>
        /// Without override this only runs when called through an ICWindowEventArgs-typed
        /// reference; through object the inherited ToString runs instead.
        /// </summary>
        public string ToString() 
        { 
            if (this.AirEventArgs != null)
            {
                return this.AirEventArgs.Type.ToString();
            }
            else
            {
                return "";
            }
        } 
    }
}
