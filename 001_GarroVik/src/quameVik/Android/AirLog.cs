/*
 * Writes one diagnostic event per call as a row in AirLogDB. Each row holds the text and the
 * calling method's name (both passed through GetEncryptString), the model, the level, the account
 * ID, the app version and the Unix event time. The static User supplies the account ID.
 */
using Foundation;
using quameVik.CoreFoundation;
using GarroVik;
using System.Diagnostics;

namespace quameVik.Android
{
	public class AirLog
	{
		public static void Log(AirModelKey key, AirLogLevel level, string text)
		{
			try
			{
				var item = new StackTrace();
				// Frame 1 is the method that called Log, not Log itself.
				var frame = item.GetFrame(1);
				var method = string.Empty;
				if (frame != null) method = frame.GetMethod().Name;

				// A text or method name longer than 10000 characters is dropped without being
				// logged.
				if ((!string.IsNullOrEmpty(text) && text.Length > 10000) || (!string.IsNullOrEmpty(method) && method.Length > 10000))
				{
					return;
				}
				// The lock serializes building and writing rows when several threads log at once.
				lock (lockerObj)
				{
					try
					{
						var dictStatItem = new JsonObject();
						var accountID = "0";
						// When User is unset, the event is recorded under account "0".
						if (User != null) accountID = User.ID;

						dictStatItem.Add("content", AirHelper.GetEncryptString(text));
						dictStatItem.Add("model", (int)key);
						dictStatItem.Add("level", (int)level);
						dictStatItem.Add("function_name", AirHelper.GetEncryptString(method));
						dictStatItem.Add("account_id", accountID);
						dictStatItem.Add("app_ver", quameVik.CoreFoundation.Common.GetSoftVersion());
						dictStatItem.Add("event_time", DateTimeHelper.ToUnixSeconds(System.DateTime.Now));
						AddToStatDB(dictStatItem);
					}
					catch (System.Exception err)
					{
						System.Console.WriteLine(err.ToString());
					} 
				}
			}
			catch (System.Exception err)
			{
				quameVik.CoreFoundation.Common.LogException(err.ToString());
			}
		}
		#region Stat
		private static void AddToStatDB(JsonObject dictStatItem)
		{
			try
			{
				AirLogDB.GetInstance().AddRow(quameVik.CoreFoundation.JsonParser.SaveString(dictStatItem));
			}
			catch (System.Exception err)
			{
				quameVik.CoreFoundation.Common.LogException(err.ToString(), "AddToStatDB");
			}
		}
		#endregion
		#region Lazy

		private static AirLogDB mLogDb { get { return AirLogDB.GetInstance(); } }
		#endregion

		public static AirUser User = null;
		static object lockerObj = new object();
	}
}
