/*
 * Holds call items for one device along with a Count that is stored separately and need not equal
 * Items.Count. Clear resets both.
 */
using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// 通话用的历史记录
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CallHistory<T>
    {
        /// <summary>
        /// Chains through the other constructors, so Items starts as an empty list and DeviceID is
        /// set before Count.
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







        public int Count { get; set; }


        public string DeviceID { get; set; }

        public List<T> Items { get; set; }

        public bool IsLoading { get; set; }

        public void Clear()
        {
            Items.Clear();
            Count = 0;
        }
    }
}
