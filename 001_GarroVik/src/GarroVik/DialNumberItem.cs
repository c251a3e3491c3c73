/*
 * Holds one phone number in a dial list together with its call state, timing, selection flag and
 * batch id. Reset returns the per-call fields to their starting values but keeps Number, Index and
 * IsRetry, so an item can be dialled again. RealNumber gives the number without separator
 * characters, and the IsEqual overloads compare against another item or a plain string.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// 拨打号码项
	/// </summary>
    public class DialNumberItem : NSObject
    {

        public DialNumberItem(string number)
        {
            Number = number;
        }
        /// <summary>
        /// 索引
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 拨打时间
        /// </summary>
        public long CallTime { get; set; }
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// 是否重拨
        /// </summary>
        public bool IsRetry { get; set; }
        /// <summary>
        /// 拨打开始时间
        /// </summary>
        public long StartDialTime { get; set; }
        /// <summary>
        /// 拨打结束时间
        /// </summary>
        public long EndDialTime { get; set; }
        /// <summary>
        /// 是否已经提交
        /// </summary>
        public bool HasPost { get; set; }
        /// <summary>
        /// 重置拨打项
        /// </summary>
        public void Reset()
        {
            // Number, Index and IsRetry are left untouched; BatchID goes back to its initial empty
            // value.
            State = CallStateEnum.None;
            IsSelected = false;
            HasPost = false;
            BatchID = "";
            CallTime = 0;
            Duration = 0;
            StartDialTime = 0;
            EndDialTime = 0;
        }
		/// <summary>
		/// 号码
		/// </summary>
		public string Number { get; set; }

		/// <summary>
		/// 真正的号码
		/// </summary>
		public string RealNumber
        {
            get
            {
                // An empty Number yields "" without running the replacements.
                if (Number.IsEmpty())
                    return "";
                // Example: "+86 138-0000*1" becomes "8613800001"; characters not listed here, such
                // as parentheses, stay.
                return Number.Replace("-", "")
                    .Replace("#", "")
                    .Replace("*", "")
                    .Replace("+", "")
                    .Replace(" ", "");
            }
        }

        /// <summary>
        /// 当前拨打状态
        /// </summary>
        public CallStateEnum State { get; set; }
        /// <summary>
        /// 通话时长
        /// </summary>
        public int Duration { get; set; }
        /// <summary>
        /// 批次ID
        /// </summary>
        public string BatchID { get; set; } = "";

        public bool IsEqual(DialNumberItem numberItem)
        {
            // An item with an empty Number never counts as equal, not even to another empty item.
            return Number.IsNotEmpty() && Number.Compare(numberItem.Number);
        }
        public bool IsEqual(string number)
        {
            // Also tries the stripped form of this item's number; the argument itself is not
            // stripped.
            return Number.IsNotEmpty() && (Number.Compare(number) || RealNumber.Compare(number));
        }
    }
}
