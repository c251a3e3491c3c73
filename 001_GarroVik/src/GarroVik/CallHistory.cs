/*
 * Holds call-history items of type T for one device, with a Count and a loading flag. Count is set
 * separately from Items, and Clear both empties the list and resets Count to 0.
 */
namespace GarroVik 
{
    using System.Collections.Generic;

    public class CallHistory<T>
    {
        public int Count
        {
            get;
            set;
        }

        public string DeviceID
        {
            get;
            set;
        }

        public List<T> Items
        {
            get;
            set;
        }

        public bool IsLoading
        {
            get;
            set;
        }

        /// <summary>
        /// The constructors chain down to the parameterless one, so every instance starts with an
        /// empty Items list and a non-null DeviceID.
        /// </summary>
        public CallHistory(string deviceId, int count) : this(deviceId)
        {
            Count = count;
        }

        public CallHistory(string deviceId) : this()
        {
            DeviceID = deviceId;
        }

        public CallHistory()
        {
            DeviceID = "";
            Count = 0;
            Items = new List<T>();
        }

        public void Clear()
        {
            Items.Clear();
            Count = 0;
        }
    }
}
