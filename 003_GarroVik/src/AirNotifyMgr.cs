using Serilog;

namespace GarroVik
{
	/// <summary>
	/// The account's system notices: how many are unread.
	/// </summary>
	public class AirNotifyMgr
	{
		static AirNotifyMgr instance;

		public static AirNotifyMgr Instance {
			get {
				if (instance == null) {
					instance = new AirNotifyMgr();
				}
				return instance;
			}
		}

		/// <summary>
		/// The number of unread system notices; -1 while it is not known.
		/// </summary>
		public int UnreadCount { get; set; } = -1;

		/// <summary>
		/// Signed in to a (new) server: the notices known so far are not its notices.
		/// </summary>
		public void ServerChanged()
		{
			Log.Information("AirNotifyMgr: server changed");
			UnreadCount = -1;
		}
	}
}
