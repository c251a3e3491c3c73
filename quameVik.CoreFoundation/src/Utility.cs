/*
 * Groups assorted helpers: formatting durations and byte counts for display, guessing a text
 * file's encoding, extracting a zip archive into a folder, and blocking for a number of seconds.
 * CheckFileEncoding(string) opens the file and delegates to the stream overload. That overload
 * looks for a byte order mark and falls back to CheckIsUTF8. unzip relies on Folder.CheckFolder to
 * create target directories and on IsInsideFolder to skip entries whose paths resolve outside the
 * target.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using Foundation;
using ICSharpCode.SharpZipLib.Zip;


namespace quameVik.CoreFoundation
{
	public static class Utility
	{

		/// <summary>
		/// Hours are shown unpadded when non-zero, otherwise as '00'; minutes and seconds are
		/// padded to two digits. So 3725 gives 1:02:05, 65 gives 00:01:05, and negative input gives
		/// 0:00.
		/// </summary>
		public static string FormatDuration (int timeSeconds)
		{
			var strTime = string.Empty;
			if (timeSeconds < 0) {
				return "0:00";
			}
			var hour = timeSeconds / 3600;
			var min  = (timeSeconds - hour * 3600) / 60;
			var sec  = (timeSeconds - hour * 3600 - min *60);

			if (hour > 0) {
				strTime = hour+":";
			} else {
				strTime = "00:";
			}

			if (strTime.Length > 0) {
				strTime = strTime + min.ToString().PadLeft(2,'0') + ":";
			} else {
				strTime = min + ":";
			}

			strTime += sec.ToString().PadLeft(2,'0');

			return strTime;
		}
		
		/// <summary>
		/// Uses decimal units (1000, not 1024) with two decimals; 1500000 gives '1.50 MB' and 999
		/// gives '999 Bytes'.
		/// </summary>
		static public string FormatFileSize(long filesize)
		{
			if (filesize >= 1000 * 1000 * 1000)
			{
				return string.Format("{0:F2} GB", filesize / (1000.0 * 1000.0 * 1000.0));
			}
			else if (filesize >= 1000 * 1000)
			{
				return string.Format("{0:F2} MB", filesize / (1000.0 * 1000.0));
			}
			else if (filesize >= 1000)
			{
				return string.Format("{0:F2} KB", filesize / (1000.0));
			}
			else
			{
				return string.Format("{0} Bytes", filesize);
			}
		}
		
		/// <summary>
		/// 检测文件编码是否为UTF-8编码格式
		/// </summary>
		/// <param name="fs"></param>
		/// <returns></returns>
		public static bool CheckIsUTF8(FileStream fs)
		{
			bool IsUTF8 = true;
			bool binary = false;
			int length2 = 0;
			int i = 0;
			byte[] bt = new byte[10000];
			
			fs.Seek(0, SeekOrigin.Begin);
			while (true)
			{
				// Stops after five blocks (at most 50000 bytes), once a multi-byte sequence has
				// been seen, or at the first invalid byte. Pure ASCII input scans all five blocks
				// and returns true, as does an empty file.
				if (i >= 5 || binary || !IsUTF8)
				{
					break;
				}
				int j = 0;
				int count = 0;
				int length = fs.Read(bt, 0, 10000);
				// Finishes a sequence that was cut off at the end of the previous block: its
				// remaining length2 bytes must all be continuation bytes (128–191).
				while (j < length2)
				{
					if (bt[j] >= 128 && bt[j] <= 191 && j < length)
					{
						j++;
					}
					else
					{
						IsUTF8 = false;
						break;
					}
				}
				length2 = 0;
				while (j < length && IsUTF8)
				{
					byte b;
					b = bt[j];
					// The lead byte sets the sequence length: under 128 is one byte, 192–223 two,
					// 224–239 three, 240–247 four, and higher values five or six. A stray
					// continuation byte (128–191) ends the scan as not UTF-8.
					if (b >= 252)
					{
						count = 6;
					}
					else if (b >= 248 && b <= 251)
					{
						count = 5;
					}
					else if (b >= 240 && b <= 247)
					{
						count = 4;
					}
					else if (b >= 224 && b <= 239)
					{
						count = 3;
					}
					else if (b >= 192 && b <= 223)
					{
						count = 2;
					}
					else if (b < 128)
					{
						count = 1;
					}
					else
					{
						count = 0;
						IsUTF8 = false;
					}
					// If the whole sequence lies in this block, its trailing bytes are checked.
					// Otherwise length2 records how many bytes spill into the next block; a 3-byte
					// lead at index 9999 of 10000 gives length2 = 2.
					if (j + count <= length)
					{
						// Finding any multi-byte sequence sets binary, which ends the scan after
						// this block, so one valid non-ASCII character is enough for a true
						// result.
						if (count > 1)
						{
							binary = true;
						}
						for (int n = j + 1; n <= j + count - 1; n++)
						{
							if (bt[n] < 128 || bt[n] > 191)
							{
								IsUTF8 = false;
								break;
							}
						}
					}
					else
					{
						length2 = j + count - length;
					}
					j += count;
				}
				i++;
			}
			return IsUTF8;

		}

		/// <summary>
		/// 判断文件编码类型
		/// </summary>
		/// <param name="fs"></param>
		/// <returns></returns>
		public static System.Text.Encoding CheckFileEncoding(FileStream fs)
		{
			System.Text.Encoding reVal = Encoding.Default;
			try
			{
				byte[] ss = new byte[2];
				fs.Seek(0, SeekOrigin.Begin);
				fs.Read(ss, 0, 2);
				// The first two bytes are joined as unpadded hex. EF BB is the start of the UTF-8
				// byte order mark, FE FF marks big-endian UTF-16 and FF FE little-endian UTF-16.
				string strCheck = ss[0].ToString("X") + ss[1].ToString("X");
				if (strCheck == "EFBB") reVal = Encoding.UTF8;
				if (strCheck == "FEFF") reVal = Encoding.BigEndianUnicode;
				if (strCheck == "FFFE") reVal = Encoding.Unicode;

				// Without a mark, the UTF-8 scan decides. Otherwise the result stays
				// Encoding.Default, which is also returned if reading throws.
				if (reVal == Encoding.Default)
				{
					if (CheckIsUTF8(fs))
					{
						reVal = Encoding.UTF8;
					}
				}
			}
			catch (Exception)
			{
			}
			return reVal;
		}
		
		/// <summary>
		/// 判断文件编码
		/// </summary>
		/// <param name="fName"></param>
		/// <returns></returns>
		public static Encoding CheckFileEncoding(string fName)
		{
			System.Text.Encoding reVal = Encoding.Default;
			try
			{
				using (FileStream fs = new FileStream(fName, FileMode.Open, FileAccess.Read))
				{
					reVal = CheckFileEncoding(fs);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return reVal;
		}
		
		/// <summary>
		/// Same as the three-argument overload with isUtf8Encoding true.
		/// </summary>
		public static int unzip(string zipfile, string unzipTo)
		{
			return Utility.unzip(zipfile, unzipTo, true);
		}
		
		/// <summary>
		/// Returns the number of files written, or -1 when reading the archive throws. A failure on
		/// a single file is only logged and leaves the count lower. Entries whose name contains
		/// __MACOSX are skipped.
		/// </summary>
		public static int unzip(string zipfile, string unzipTo, bool isUtf8Encoding)
		{
			ZipInputStream zis = new ZipInputStream(File.OpenRead(zipfile));
			ZipEntry theEntry = null;
			int unzipedCount = 0;
			try
			{
				// Normalising to exactly one trailing slash lets entry names be appended directly
				// and gives IsInsideFolder a clean folder prefix.
				unzipTo = unzipTo.TrimEnd(new char[]
				{
					'/'
				}) + "/";
				do
				{
					theEntry = zis.GetNextEntry();
					if (theEntry != null && !theEntry.Name.Contains("__MACOSX"))
					{
						string newPathAndFile = unzipTo + theEntry.Name.Replace("\\", "/");
						// Entries such as '../x' that resolve outside unzipTo are logged and
						// skipped. Here continue jumps to the loop condition, which holds because
						// the entry is non-null.
						if (!IsInsideFolder(unzipTo, newPathAndFile))
						{
							Console.WriteLine("skipped entry " + theEntry.Name + "\t" + zipfile);
							continue;
						}
						if (theEntry.IsFile)
						{
							try
							{
								// Parent folders are created first because File.Create does not
								// create them.
								Folder.CheckFolder(newPathAndFile.Substring(0, newPathAndFile.LastIndexOf("/")));
								using (FileStream streamWriter = File.Create(newPathAndFile))
								{
									byte[] data = new byte[102400];
									int size = zis.Read(data, 0, data.Length);
									while (size > 0)
									{
										streamWriter.Write(data, 0, size);
										size = zis.Read(data, 0, data.Length);
									}
									unzipedCount++;
									streamWriter.Close();
								}
							}
							catch (Exception ex)
							{
								Console.WriteLine(ex.Message + "\t" + zipfile);
							}
						}
						else if (theEntry.IsDirectory)
						{
							Folder.CheckFolder(newPathAndFile);
						}
					}
				}
				while (theEntry != null);
			}
			catch (Exception ex2)
			{
				Console.WriteLine(ex2.Message + "\t" + zipfile);
				unzipedCount = -1;
			}
			zis.Close();
			return unzipedCount;
		}

		/// <summary>
		/// Both paths are made absolute, so '..' segments are resolved before the prefix check. The
		/// trailing '/' on basePath stops '/a/bc' from counting as inside '/a/b', and the second
		/// test accepts the folder itself.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			var basePath = Path.GetFullPath(folder).TrimEnd('/') + "/";
			var fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.Ordinal) || fullPath.TrimEnd('/') + "/" == basePath;
		}
		/// <summary>
		///  等待指定的秒数
		/// </summary>
		/// <param name="timer">Timer.</param>
		public static void WaitSeconds(double timer)
		{
			var startTime = System.Diagnostics.Stopwatch.StartNew();
			do
			{
				System.Threading.Thread.Sleep(50);
			}
			while (startTime.Elapsed.TotalSeconds <= timer);
		}

	}
}
