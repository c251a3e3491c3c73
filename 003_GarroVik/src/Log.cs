using Mono.Zeroconf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ude;

namespace GarroVik
{
	public static class Log
	{
		public static string DefaultLogFile
		{
			get
			{
				// File name carries the date as yyyyMMdd after the prefix, so a new file is used
				// each calendar day; DeleteExpiredFiles relies on those eight digits.
				string text = "_log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
				return Path.Combine(SeldeVia.Folder.LogsFolder, text);
			}
		}

		/// <summary>
		/// When beforeDate is 0 it becomes today minus maxDays as a yyyyMMdd number, e.g. 20240110
		/// minus 7 days gives 20240103; files dated earlier than that are deleted, that day itself
		/// is kept.
		/// </summary>
		private static void DeleteExpiredFiles(string folder, int beforeDate = 0, int maxDays = 7, string fileNamePrefixes = "")
		{
			string[] files = Directory.GetFiles(folder);
			if (beforeDate == 0)
			{
				beforeDate = (DateTime.Now.AddDays(-1 * maxDays).ToString("yyyyMMdd")).ToInt32();
			}
			if (files.Length > 0)
			{
				try
				{
					string[] filenames = new string[]
					{
						"_log_",
						"_channel1_",
						"_bytesperframe_",
						"_TransferBinaryFileManager_",
						"_FtpService_",
						"_NetworkState_",
						"_SocketThread_",
						"_NetworkSystem_",
						"_SSLThread_"
					};
					if (fileNamePrefixes.IsNotEmpty())
					{
						// A non-empty fileNamePrefixes replaces the whole default prefix list;
						// entries are separated by ';'.
						filenames = fileNamePrefixes.Split(';', StringSplitOptions.None);
					}
					string[] array = filenames;
					for (int i = 0; i < array.Length; i++)
					{
						string aitem = array[i];
						IEnumerable<string> enumerable = from aa in files
						where Path.GetFileName(aa).StartsWithEx(aitem)
						select aa;
						if (enumerable != null)
						{
							foreach (string item in enumerable)
							{
								string fileName = Path.GetFileName(item);
								// The eight characters right after the prefix must be the yyyyMMdd
								// date; shorter names are skipped, e.g. "_log_20240102.txt" with
								// prefix "_log_" yields 20240102.
								if (fileName.Length >= aitem.Length + 8 && ((fileName.Substring(aitem.Length, 8)).ToInt32()) < beforeDate)
								{
									item.DeleteFile();
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Warning(ex, "基于时间的文件夹文件清理[Error]", Array.Empty<object>());
				}
				// Crash files are checked separately in the same folder because their date is the
				// third '_'-separated field rather than a fixed offset after the prefix.
				try
				{
					IEnumerable<string> enumerable2 = from aa in files
					where Path.GetFileName(aa).StartsWithEx("_ExceptionService_")
					select aa;
					if (enumerable2 != null)
					{
						foreach (string item2 in enumerable2)
						{
							string[] array2 = Path.GetFileNameWithoutExtension(item2).Split(new char[1]
							{
								'_'
							}, StringSplitOptions.None);
							// For "_ExceptionService_20240102" the split gives an empty first
							// field, then "ExceptionService", then the date at index 2.
							if (array2.Length >= 2 && ((array2[2]).ToInt32()) < beforeDate)
							{
								item2.DeleteFile();
							}
						}
					}
				}
				catch (Exception ex2)
				{
					Warning(ex2, "基于时间的异常文件夹文件清理[Error]", Array.Empty<object>());
				}
			}
		}

		public static void DeleteHistoryLogs(int deltimes = 0, int maxDays = 7, string deleteLogFileNames = "")
		{
			DeleteExpiredFiles(SeldeVia.Folder.LogsFolder, deltimes, maxDays, deleteLogFileNames);
			// Crash files are always matched by the "_ExceptionService_" prefix, whatever
			// deleteLogFileNames holds.
			DeleteExpiredFiles(SeldeVia.Folder.ExceptionFolder, deltimes, maxDays, "_ExceptionService_");
		}

		static Log()
		{
			InitDefaultLog();
		}

		private static void InitDefaultLog()
		{
			try
			{
				// Verbose or develop mode logs everything; otherwise only Information and above.
				Serilog.Core.LoggingLevelSwitch levelSwitch = new Serilog.Core.LoggingLevelSwitch((SeldeVia.Common.IsVerboseLog || SeldeVia.Common.IsDevelop) ? Serilog.Events.LogEventLevel.Verbose : Serilog.Events.LogEventLevel.Information);
				// File sink limit is 1 GiB (1073741824 bytes) and the file is opened shared, so
				// other readers can open it while it is written.
				Serilog.Log.Logger = new Serilog.LoggerConfiguration().MinimumLevel.ControlledBy(levelSwitch).WriteTo.Console().WriteTo.File(DefaultLogFile, (SeldeVia.Common.IsVerboseLog || SeldeVia.Common.IsDevelop) ? Serilog.Events.LogEventLevel.Verbose : Serilog.Events.LogEventLevel.Information, "[{Timestamp:yyyy-MM-dd HH:mm:ss.fffzzz}] {Level:u3} {Message:lj}{NewLine}{Exception}", (IFormatProvider)null, 1073741824L, (Serilog.Core.LoggingLevelSwitch)null, false, true, (TimeSpan?)null).CreateLogger();
			}
			catch (Exception ex)
			{
				// Setup failure is written through LogException because the Serilog logger may not
				// exist at this point.
				SeldeVia.Common.LogException(ex.ToString(), "_log_");
			}
		}

		public static void ReInitLog()
		{
			try
			{
				// The file is copied out, deleted and moved back before the logger is rebuilt for
				// the same path.
				if (File.Exists(DefaultLogFile))
				{
					string text = DefaultLogFile + ".log";
					text.DeleteFile();
					File.Copy(DefaultLogFile, text);
					File.Delete(DefaultLogFile);
					File.Move(text, DefaultLogFile);
				}
				InitDefaultLog();
			}
			catch (Exception ex)
			{
				Warning(ex, "日志文件重新初始化[Error]", Array.Empty<object>());
			}
		}

		private static string MaskSensitiveText(string text)
		{
			// If today's log file is missing, for example after the date changes or the file is
			// removed, the logger is rebuilt so writing goes to DefaultLogFile again.
			if (!File.Exists(DefaultLogFile))
			{
				InitDefaultLog();
			}
			// The message template and string propertyValues are masked. Matching and Replace
			// both ignore case; "pin" also matches inside ordinary words.
			if (text.IndexOf("ssid:", StringComparison.CurrentCultureIgnoreCase) >= 0 || text.IndexOf("pwd:", StringComparison.CurrentCultureIgnoreCase) >= 0 || text.IndexOf("psw:", StringComparison.CurrentCultureIgnoreCase) >= 0 || text.IndexOf("password", StringComparison.CurrentCultureIgnoreCase) >= 0 || text.IndexOf("pw:", StringComparison.CurrentCultureIgnoreCase) >= 0 || text.IndexOf("psk", StringComparison.CurrentCultureIgnoreCase) >= 0 || text.IndexOf("pin", StringComparison.CurrentCultureIgnoreCase) >= 0 || text.IndexOf("subject_alt_name", StringComparison.CurrentCultureIgnoreCase) >= 0)
			{
				text = text.Replace("ssid:", "xSSIDx:", StringComparison.OrdinalIgnoreCase).Replace("pwd:", "xxPWDx:", StringComparison.OrdinalIgnoreCase).Replace("psw:", "xxPWDx:", StringComparison.OrdinalIgnoreCase)
					.Replace("password", "xxPASSWORDx", StringComparison.OrdinalIgnoreCase)
					.Replace("pw:", "xxPWx:", StringComparison.OrdinalIgnoreCase)
					.Replace("psk", "xxPASSWORDx", StringComparison.OrdinalIgnoreCase)
					.Replace("pin", "xxPIN", StringComparison.OrdinalIgnoreCase)
					.Replace("subject_alt_name", "xxxSUBJECT_ALT_NAMEx", StringComparison.OrdinalIgnoreCase);
			}
			return text;
		}

		private static object[] MaskValues(object[] values)
		{
			if (values == null)
			{
				return values;
			}
			return values.Select(v => v is string s ? MaskSensitiveText(s) : v).ToArray();
		}

		/// <summary>
		/// string.Replace with a comparison, which .NET Framework does not have.
		/// </summary>
		private static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
		{
			int index = text.IndexOf(oldValue, comparison);
			while (index >= 0)
			{
				text = text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
				index = text.IndexOf(oldValue, index + newValue.Length, comparison);
			}
			return text;
		}

		/// <summary>
		/// Every logging method swallows all exceptions so that logging never makes the caller
		/// fail.
		/// </summary>
		public static void Verbose(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Verbose(MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Verbose(exception, MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Debug(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Debug(MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Debug(exception, MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Information(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Information(MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Information(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Information(exception, MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Warning(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Warning(MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Warning(exception, MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Error(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Error(MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Error(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Error(exception, MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Fatal(string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Fatal(MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		public static void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
		{
			try
			{
				WriteConsoleJointly(delegate
				{
					Serilog.Log.Fatal(exception, MaskSensitiveText(messageTemplate), MaskValues(propertyValues));
				});
			}
			catch
			{
			}
		}

		private static void WriteConsoleJointly(Action action)
		{
			// While logs are being zipped the write is moved to a background thread that checks
			// once a second and writes only after zipping ends, so messages can arrive late and
			// out of order.
			if (AirConfig.Shares.InZipLogFile)
			{
				ThreadManager.Shares.Start("日志队列", delegate
				{
					while (AirConfig.Shares.InZipLogFile)
					{
						SpinWait.SpinUntil(() => false, 1000);
						Console.WriteLine("InZipLogFile: {0}", AirConfig.Shares.InZipLogFile);
					}
					action?.Invoke();
				}, null);
			}
			else
			{
				action?.Invoke();
			}
		}
	}
}
