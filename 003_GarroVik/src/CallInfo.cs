using System;

namespace GarroVik
{
    /// <summary>
    /// 通话记录的model
    /// </summary>
    public class CallInfo : IComparable<CallInfo>, IEquatable<CallInfo>
    {
        public CallInfo()
        {
            Id = string.Empty;
            Name = string.Empty;
            PhoneNumber = string.Empty;
            CallShowDate = string.Empty;
            CallDate = DateTime.MinValue;
            // MinValue marks a duration that was never set; Convert always overwrites it.
            CallTimeSpan = System.TimeSpan.MinValue;
        }


        /// <summary>
        /// Orders by Id as text with culture-sensitive string comparison, so "10" sorts before "9";
        /// other must not be null.
        /// </summary>
        public int CompareTo(CallInfo other)
        {
            return this.Id.CompareTo(other.Id);
        }

        /// <summary>
        /// Equality depends only on Id, so two calls with the same Id count as equal whatever their
        /// other fields; GetHashCode follows Id to match.
        /// </summary>
        public bool Equals(CallInfo other)
        {
            return this.Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }


        /// <summary>
        /// 获取或设置是否正在刷新数据
        /// </summary>
        public bool IsReading { get; set; }

        /// <summary>
        /// 获取或设置Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 获取或设置Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 电话号码
        /// </summary>
        public string PhoneNumber
        {
            // Never returns null; a null assignment reads back as an empty string.
            get
            {
                if (m_PhoneNumber == null)
                {
                    m_PhoneNumber = "";
                }
                return m_PhoneNumber;
            }
            set { m_PhoneNumber = value; }
        }

        /// <summary>
        /// 是否含有照片
        /// </summary>
        public bool HasPhoto { get; set; }

        /// <summary>
        /// 获取是否正在加载中
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// 获取或设置人物图片
        /// </summary>
        public AppKit.NSImage Photo { get; set; }


        /// <summary>
        /// 获取或设置显示的时间
        /// </summary>
        public string CallShowDate { get; set; }


        /// <summary>
        /// 获取或设置时间
        /// </summary>
        public DateTime CallDate { get; set; }


        /// <summary>
        /// 获取或设置通话时长
        /// </summary>
        public TimeSpan CallTimeSpan { get; set; }


        /// <summary>
        /// 获取或设置呼叫的方式
        /// </summary>
        public CallType CallType { get; set; }



        /// <summary>
        /// 获取或设置进行联系的联系人
        /// </summary>
        public PhoneContact PhoneContact { get; set; }


        #region 字段

        /// <summary>
        /// 电话号码
        /// </summary>
        private string m_PhoneNumber;

        #endregion
    }
}
