/*
 * Static logging front end over Serilog that masks sensitive-looking words before anything is
 * written, and removes old log files. The static constructor runs InitLog once, on first use of
 * the class, pointing the global Serilog logger at the console and at a per-day file under
 * Folder.LogsFolder. Every level method passes its template and string property values through
 * ReplaceMessage, which also reruns InitLog when today's file is missing. Each level method
 * swallows exceptions, so logging never throws to callers. ReInitLog recreates the current file
 * and rebuilds the logger.
 */
using System;
using System.IO;
using System.Linq;
using Serilog;
using Newtonsoft.Json.Linq;
using WebSocket4Net;
using Serilog.Events;
using SeldeVia;


namespace GarroVik
{
	public static class Log
	{
		/// <summary>
		/// The name is rebuilt from the current date on every read, so after midnight it names a
		/// new day's file. ReplaceMessage relies on this to notice the change.
		/// </summary>
		public static string DefaultLogFile
		{
			get
			{
				string logFile = "Log" + DateTime.Now.ToString("yyyyMMdd") + ".log";
				return Path.Combine(Folder.LogsFolder, logFile);
			}
		}

		/// <summary>
		/// Deletes files whose embedded eight-digit yyyyMMdd stamp, compared as an integer, is
		/// before seven days ago. "Log" and "Stream" names carry the date right after the prefix,
		/// and "streaming" names carry it as the last eight characters before the extension.
		/// </summary>
		public static void DeleteHistoryLog()
		{

			string[] cachefile = Directory.GetFiles(Folder.LogsFolder);
			DateTime cachefileTime = DateTime.Now;
			cachefileTime = cachefileTime.AddDays(-7);
			int deltimes = cachefileTime.ToString("yyyyMMdd").ToInt32();
			int length = 8;

			if (cachefile.Length != 0)
			{
				// Length > 10 ensures at least 11 characters, so Substring(3, 8) stays in range.
				// The Stream query uses > 13 for Substring(6, 8) in the same way.
				var slectcachefile = from ai in cachefile
									 where Path.GetFileName(ai).StartsWith("Log", StringComparison.Ordinal) && Path.GetFileName(ai).Length > 10 
									 && Path.GetFileName(ai).Substring(3, length).ToInt32() < deltimes
									 select ai;

				if (slectcachefile != null)
				{
					foreach (string aa in slectcachefile)
					{
						aa.DeleteFile();
					}
				}

				var slectcachefile1 = from ai in cachefile
									  where Path.GetFileName(ai).StartsWith("Stream", StringComparison.Ordinal) && Path.GetFileName(ai).Length > 13
									  && Path.GetFileName(ai).Substring(6, length).ToInt32() < deltimes
									  select ai;
				if (slectcachefile1 != null)
				{
					foreach (string aa in slectcachefile1)
					{
						aa.DeleteFile();
					}
				}

				var slectcachefile2 = from ai in cachefile
									  where Path.GetFileName(ai).StartsWith("streaming", StringComparison.Ordinal) && Path.GetFileNameWithoutExtension(ai).Length > 10
									  && Path.GetFileNameWithoutExtension(ai).Substring(Path.GetFileNameWithoutExtension(ai).Length - 8).ToInt32() < deltimes
									  select ai;
				if (slectcachefile2 != null)
				{
					foreach (string aa in slectcachefile2)
					{
						aa.DeleteFile();
					}
				}
			}
		}

		static Log()
		{
			InitLog();
		}

		private static void InitLog()
		{
			try
			{
				// The logger minimum is Verbose, so the console receives every event, while the
				// file keeps Information and above unless Common.IsVerboseLog is set. The
				// positional file arguments set a 1 GiB size limit, shared file access, no
				// time-based rolling and 31 retained files.
				var toLogLevel = Common.IsVerboseLog ? LogEventLevel.Verbose : LogEventLevel.Information;
				Serilog.Log.Logger = new LoggerConfiguration().
							 MinimumLevel.Verbose().
							 WriteTo.Console().
							 WriteTo.File(DefaultLogFile, toLogLevel, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 1073741824, null, false, true, null, RollingInterval.Infinite, false,
								 31).
							 CreateLogger();
			}
			catch (Exception e)
			{
				// Errors go to Common.LogException, because the Serilog logger may not be usable
				// at this point.
				Common.LogException(e.ToString(), "Log");
			}
		}
		public static void ReInitLog()
		{
			try
			{
				// Copy, delete and move leave the same content under the same name as a new file
				// before the logger is rebuilt. A failure skips InitLog and is only logged as a
				// warning.
				if (System.IO.File.Exists(DefaultLogFile))
				{
					string fnname = DefaultLogFile + ".bak";
					fnname.DeleteFile();

					System.IO.File.Copy(DefaultLogFile, fnname);
					System.IO.File.Delete(DefaultLogFile);
					System.IO.File.Move(fnname, DefaultLogFile);

				}
				InitLog();
			}
			catch (Exception e)
			{
				Log.Warning(e, "Log.ReInitLog");
			}
		}
		/// <summary>
		/// Masks words in the template; MaskValues does the same for string property values.
		/// </summary>
		private static string ReplaceMessage(string message)
		{
			// Checking on every call lets logging reopen a fresh file when the date changes or the
			// file is deleted.
			if (!File.Exists(DefaultLogFile))
			{
				InitLog();
			}
			// The check and Replace below both ignore case, so "Password" is masked too.
			if (message.IndexOf("mail", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| message.IndexOf("password", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| message.IndexOf("pwd", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| message.IndexOf("account", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| message.IndexOf("token", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| message.IndexOf("acct", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| message.IndexOf("contact", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| message.IndexOf("dataflow", StringComparison.InvariantCultureIgnoreCase) >= 0
				)
			{
				// Order matters here: account_id is replaced before account, so "account_id=5"
				// becomes "a?=5" rather than "a?_id=5".
				message = message.Replace("mail", "m?", StringComparison.OrdinalIgnoreCase)
					.Replace("password", "p?", StringComparison.OrdinalIgnoreCase)
					.Replace("pwd", "p?", StringComparison.OrdinalIgnoreCase)
					.Replace("account_id", "a?", StringComparison.OrdinalIgnoreCase)
					.Replace("account", "a?", StringComparison.OrdinalIgnoreCase)
					.Replace("token", "t?", StringComparison.OrdinalIgnoreCase)
					.Replace("acct", "a?", StringComparison.OrdinalIgnoreCase)
					.Replace("contact", "c?", StringComparison.OrdinalIgnoreCase)
					.Replace("dataflow", "d?", StringComparison.OrdinalIgnoreCase);
			}
			return message;
		}

		/// <summary>
		/// Only string values are masked; other objects pass through unchanged, and a null array is
		/// returned as is.
		/// </summary>
		private static object[] MaskValues(object[] values)
		{
			if (values == null)
			{
				return values;
			}
			return values.Select(v => v is string s ? ReplaceMessage(s) : v).ToArray();
		}

		/// <summary>
		/// string.Replace with a comparison, which .NET Framework does not have.
		/// </summary>
		private static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
		{
			// The search resumes after the inserted text, so a replacement is never rescanned. For
			// example, "pwdpwd" with "p?" becomes "p?p?".
			int index = text.IndexOf(oldValue, comparison);
			while (index >= 0)
			{
				text = text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
				index = text.IndexOf(oldValue, index + newValue.Length, comparison);
			}
			return text;
		}

		public static void Verbose(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Verbose(ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}

		public static void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Verbose(exception, ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}
		public static void Debug(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Debug(ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}

		public static void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Debug(exception, ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}
		public static void Information(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Information(ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}

		public static void Information(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Information(exception, ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}
		public static void Warning(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Warning(ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}

		/// <summary>
		/// With the default empty template, only the exception itself carries content.
		/// </summary>
		public static void Warning(Exception exception, string messageTemplate = "", params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Warning(exception, ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}

		/// <summary>
		/// The exception alone, under its own message.
		/// </summary>
		public static void Warning(Exception exception)
		{
			// The message is passed as a property value, so it is masked as well, and any braces
			// in it are not read as template holes.
			Warning(exception, "{Message}", exception.Message);
		}
		public static void Error(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Error(ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}

		public static void Error(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Error(exception, ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}
		public static void Fatal(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Fatal(ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}
		public static void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				Serilog.Log.Fatal(exception, ReplaceMessage(messageTemplate), MaskValues(propertyValues));
			}
			catch
			{
			}
		}

	}
}
