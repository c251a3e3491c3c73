/*
 * Holds the fields shared by message-related classes: a device, sender number, message type,
 * content, account, tag and a PID. The constructor only binds the device. From and PType start at
 * "-1", while Content, AccountID and Tag start empty.
 */
namespace GarroVik
{
	using System;
	using Foundation;

	#region AirMsgBase 和短信文件相关的类的父类, 包含的属性有子类共有的, 该类不提供相关操作
	/// <summary>
	/// AirMsgBase 和短信文件相关的类的父类, 包含的属性有子类共有的, 该类不提供相关操作
	/// </summary>
	public class AirMsgBase
	{
		public AirMsgBase(AirDevice dev)
		{
			mDevice = dev;
		}

		/// <summary>
		/// Stamped from the local clock when the object is created, not read from any message.
		/// </summary>
		public DateTime Date = DateTime.Now;

		public int PID;
		private AirDevice mDevice;
		private string mFrom = "-1"; //E:164 手机号码
		private string mPType = "-1"; //消息类型
		private string mContent = "";
		private string mAccountID = "";
		private string mTag = "";

		//控制表示修改时候是否需要插入数据库。修改时注意插入顺序问题
		private bool mNeedInsertToDb = true;

		#region Getter Setter

		public string Tag
		{ get { return mTag; } set { mTag = value; } }

		public string AccountID
		{ get { return mAccountID; } set { mAccountID = value; } }

		public string Content
		{ get { return mContent; } set { mContent = value; } }

		public string From
		{ get { return mFrom; } set { mFrom = value; } }

		public AirDevice Device
		{ get { return mDevice; } set { mDevice = value; } }

		public string PType
		{ get { return mPType; } set { mPType = value; } }

		public bool NeedInsertToDb
		{ get { return mNeedInsertToDb; } set { mNeedInsertToDb = value; } }

		#endregion
	}
	#endregion

}
