/*
 * Resolves bundle resource paths, images and localized strings for the macOS app, and keeps a
 * downloadable web_extend.zip package current. Image lookups prefer @2x variants when the main
 * screen's backing scale factor is 2. CheckHtmlResouce compares the local package hash with a
 * digest from an upgrade endpoint and hands a verified download to a callback. String lookups pick
 * a locale's .lproj bundle and fall back to English. Most failures are logged and turned into
 * null, empty or key values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using AppKit;
using CoreGraphics;
using Foundation;
using GarroVik;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
	public struct ResourcesHelper
	{
		public static string GetImageFile(string filename, bool twoIcon = true)
		{
			return ResourcesHelper.GetImageFile(NSBundle.MainBundle.ResourcePath, filename, twoIcon);
		}

		public static string GetImageFile(string path, string filename, bool twoIcon = true)
		{
			string text = "";
			if (NSScreen.MainScreen.BackingScaleFactor == 2f & twoIcon)
			{
				string str = Path.GetFileNameWithoutExtension(filename) + "@2x";
				string arg = Path.GetExtension(filename);
				text = Path.Combine(path, str + arg);
				if (!File.Exists(text))
				{
					text = Path.Combine(path, filename);
				}
			}
			else
			{
				text = Path.Combine(path, filename);
			}
			return text;
		}

		public static string GetFile(string subPath, string filename)
		{
			// subPath and filename are joined with "/", so ("Resources", "a.zip") gives
			// ResourcePath/Resources/a.zip.
			return Path.Combine(NSBundle.MainBundle.ResourcePath, string.Format("{0}/{1}", subPath, filename));
		}

		public static string GetResourcesPath(string subPath)
		{
			return Path.Combine(NSBundle.MainBundle.ResourcePath, subPath);
		}

		public static NSImage GetImage(string filename)
		{
			NSImage result = null;
			try
			{
				// ImageNamed gets the name without its extension, so "logo.png" looks up "logo"; a
				// miss is logged and null returned.
				result = NSImage.ImageNamed(Path.GetFileNameWithoutExtension(filename));
				if (result == null)
				{
					Log.Debug("resource[{0}] not exist!", new object[]
					{
						filename
					});
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning(ex, "ResourcesHelper.GetImage", Array.Empty<object>());
			}
			return result;
		}

		public static NSImage GetResourceGifImage(string fileName, bool hdImage = true)
		{
			NSImage result = null;
			try
			{
				string str = Path.GetFileNameWithoutExtension(fileName);
				string filename = "";
				nfloat backingScaleFactor = NSScreen.MainScreen.BackingScaleFactor;
				if (hdImage)
				{
					if (backingScaleFactor == 2f)
					{
						filename = str + "@2x.gif";
					}
					else
					{
						filename = str + "@1x.gif";
					}
					filename = Path.Combine(NSBundle.MainBundle.ResourcePath, filename);
					if (!File.Exists(filename))
					{
						filename = str + "@1x.gif";
					}
				}
				else
				{
					filename = str + "@1x.gif";
				}
				result = NSImage_Extension.ToImage(filename, false);
			}
			catch (System.Exception ex)
			{
				Log.Warning(ex, "ResourcesHelper.GetResourceGifImage", Array.Empty<object>());
			}
			return result;
		}

		/// <summary>
		/// Cuts the index-th of count equal-width slices from a horizontal strip. A 300-wide strip
		/// with count 3 gives width 100, and index 2 reads source x 200 to 300 into a new 100-wide
		/// image. A non-positive slice size leaves an empty NSImage, and an invalid source gives
		/// null.
		/// </summary>
		public static NSImage GetImageFromGroups(NSImage source, int index, int count)
		{
			if (!source.IsValid())
			{
				return null;
			}
			NSImage result = null;
			using (new NSAutoreleasePool())
			{
				try
				{
					result = new NSImage();
					if (source != null)
					{
						nfloat width = source.Size.Width / (nfloat)count;
						nfloat height = source.Size.Height;
						if (width > 0f && height > 0f)
						{
							result = new NSImage(new CGSize(width, height));
							CGRect fromRect = new CGRect(0f, 0f, width, height);
							CGRect cgrect = new CGRect(width * index, 0f, width, height);
							result.LockFocus();
							using (NSDictionary nsdictionary = new NSDictionary())
							{
								// Draw takes the destination rect first and the source rect
								// second, so fromRect is where the slice lands and cgrect is where
								// it is read.
								source.Draw(fromRect, cgrect, NSCompositingOperation.Highlight, 1f, true, nsdictionary);
							}
							result.UnlockFocus();
						}
					}
				}
				catch (System.Exception ex)
				{
					Log.Warning(ex, "ResourcesHelper.GetImageFromGroups", Array.Empty<object>());
				}
			}
			return result;
		}

		public static string GetHtmlResource(string fileName)
		{
			// fileName is appended straight after "web_extend" with no separator, so it must start
			// with one, e.g. "/index.html".
			return Path.Combine(SeldeVia.Folder.ExtendResourceFolder, "web_extend" + fileName);
		}

		public static string GetBizHtmlResource(string fileName)
		{
			return Path.Combine(SeldeVia.Folder.ExtendResourceFolder, "web_biz" + fileName);
		}

		public static string GetHtmlVersion(string file)
		{
			string result = "";
			try
			{
				// With no file given, the "version" file in the extend folder is read. Only its
				// first line is returned, or "" if the file is missing, empty or unreadable.
				string text = string.IsNullOrEmpty(file) ? Path.Combine(SeldeVia.Folder.ExtendResourceFolder, "version") : file;
				if (File.Exists(text))
				{
					string[] lines = File.ReadAllLines(text);
					if (lines.Length != 0)
					{
						result = lines[0];
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning(ex, "dataPad load fail,", Array.Empty<object>());
			}
			return result;
		}

		public static void CheckHtmlResouce(EventHandler<ExecuteResultArgs> callBack)
		{
			// The check runs in a delegate started through ThreadManager, so this method returns
			// at once and callBack is invoked from that delegate.
			ThreadManager.Shares.Start("HtmlResouce", delegate()
			{
				try
				{
					// The cached zip is preferred over the bundled one; its hash stands for the
					// installed package and stays "" when neither exists.
					string text = Path.Combine(SeldeVia.Folder.ResourceCacheFolder, "web_extend.zip");
					string packageHash = "";
					if (!File.Exists(text))
					{
						text = ResourcesHelper.GetFile("Resources", "web_extend.zip");
					}
					if (File.Exists(text))
					{
						packageHash = FileHelper.GetFileHash(text);
					}
					string url = string.Format(AirSetting.UrlUpgradeWebPackage, SeldeVia.Common.GetVersionNumber(), SeldeVia.Common.GetSoftVersion(), AirHelper.Device_Type);
					ExecuteResult stringFromUrl = WebHelper.Share.GetString(url);
					if (stringFromUrl.NoError)
					{
						JsonObject jsonObject = JsonParser.ParseString(stringFromUrl.ToString());
						if (jsonObject.GetInt("stat") == 1)
						{
							JsonObject @object = jsonObject.GetObject("content");
							string @string = @object.GetString("digest", false);
							url = @object.GetString("url", false);
							// A download happens when there is no local hash or it differs from
							// the server digest, and the server gave a URL. The result always goes
							// to the cache path, replacing the old file.
							if ((packageHash.IsEmpty() || !packageHash.Compare(@string)) && !url.IsEmpty())
							{
								text = Path.Combine(SeldeVia.Folder.ResourceCacheFolder, "web_extend.zip");
								Log.Information("web_extend.zip file is older. Begin downloading...", Array.Empty<object>());
								try
								{
									File.Delete(text);
									if (WebHelper.Share.DownloadFileForSync(url, text) && File.Exists(text))
									{
										packageHash = FileHelper.GetFileHash(text);
										// Only a download whose hash matches the digest reaches
										// callBack, and a mismatch is deleted. An up-to-date
										// package or any failure produces no callback.
										if (packageHash.Compare(@string))
										{
											Log.Information("web_extend.zip file download OK. Start uncompress it...", Array.Empty<object>());
											if (callBack != null)
											{
												callBack(null, new ExecuteResultArgs(text));
											}
										}
										else
										{
											text.DeleteFile();
										}
									}
								}
								catch (System.IO.IOException ex)
								{
									Log.Warning(ex, "HtmlResouce", Array.Empty<object>());
								}
							}
						}
					}
					else
					{
						Log.Information("DOwnload and Unzip Html Resource Fail. ReturnCode({0}), url({1})", new object[]
						{
							stringFromUrl.ReturnCode,
							stringFromUrl.Message
						});
					}
				}
				catch (System.Exception ex)
				{
					Log.Warning(ex, "HtmlResouce", Array.Empty<object>());
				}
			}, null);
		}

		public static string GetString(string key)
		{
			return ResourcesHelper.GetString(key, AirConfig.Shares.CurrentUILanguage);
		}

		public static string GetString(string key, string locale)
		{
			string result = key;
			try
			{
				// Uses locale.lproj when that path exists and loads, otherwise en.lproj.
				// LocalizedString returns the key itself when no entry exists, and an exception
				// also yields the trimmed key.
				NSBundle nsbundle = (NSBundle.MainBundle.PathForResource(locale, "lproj") != null) ? (NSBundle.FromPath(NSBundle.MainBundle.PathForResource(locale, "lproj")) ?? NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en", "lproj"))) : NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en", "lproj"));
				if (nsbundle != null)
				{
					result = nsbundle.LocalizedString(key, "", "");
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning("[ResourcesHelper](func GetString) parameter:{0}\r\n{1}", new object[]
				{
					ex.ToString(),
					locale,
					key
				});
			}
			return result.Trim();
		}

		public static string GetBusinessString(string key)
		{
			return ResourcesHelper.GetBusinessString(key, AirConfig.Shares.CurrentUILanguage);
		}

		public static string GetBusinessString(string key, string locale)
		{
			string result = key;
			try
			{
				// Same lookup as GetString, but over "business-{locale}.lproj" with
				// "business-en.lproj" as the fallback.
				NSBundle nsbundle = (NSBundle.MainBundle.PathForResource(string.Format("business-{0}", locale), "lproj") != null) ? (NSBundle.FromPath(NSBundle.MainBundle.PathForResource(string.Format("business-{0}", locale), "lproj")) ?? NSBundle.FromPath(NSBundle.MainBundle.PathForResource("business-en", "lproj"))) : NSBundle.FromPath(NSBundle.MainBundle.PathForResource("business-en", "lproj"));
				if (nsbundle != null)
				{
					result = nsbundle.LocalizedString(key, "", "");
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning("[ResourcesHelper](func GetString) parameter:{0}\r\n{1}", new object[]
				{
					ex.ToString(),
					locale,
					key
				});
			}
			return result.Trim();
		}
	}
}
