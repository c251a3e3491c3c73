/*
 * Locates bundled and downloaded resources: image paths and NSImage objects chosen by screen
 * scale, HTML pages under the extended resource folder, and localized strings from .lproj bundles.
 * Image lookups prefer an @2x variant when the main screen's backing scale factor is exactly 2,
 * and fall back to the plain name. CheckHtmlResouce compares the local web package's hash with the
 * one the server reports and downloads a replacement into the resource cache. It passes the new
 * file's path to the callback only once that file's hash matches. String lookups fall back to an
 * English bundle, and failing that return the key itself.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using SeldeVia;
using System.IO;
using Newtonsoft.Json;

namespace GarroVik
{
    /// <summary>
    /// resource url
    /// </summary>
    public struct ResourcesHelper
    {
        #region icon

        public static string GetImageFile(string filename, bool twoIcon = true)
        {
            return GetImageFile(NSBundle.MainBundle.ResourcePath, filename, twoIcon);
        }

        public static string GetImageFile(string path, string filename, bool twoIcon = true)
        {
            string result = "";
            if (NSScreen.MainScreen.BackingScaleFactor == 2 && twoIcon)
            {
                string t_filename = Path.GetFileNameWithoutExtension(filename) + "@2x";
                string t_extension = Path.GetExtension(filename);
                result = Path.Combine(path, t_filename + t_extension);
                if (!File.Exists(result))
                {
                    result = Path.Combine(path, filename);
                }
            }
            else
            {
                result = Path.Combine(path, filename);
            }
            return result;
        }

        public static string GetFile(string subPath, string filename)
        {
            // The two parts are joined with '/' before Combine. With an empty subPath the joined
            // part starts with '/', which Path.Combine treats as rooted, so the bundle path is
            // dropped.
            return Path.Combine(NSBundle.MainBundle.ResourcePath, string.Format("{0}/{1}", subPath, filename));
        }

        public static string GetResourcesPath(string subPath)
        {
            return Path.Combine(NSBundle.MainBundle.ResourcePath, subPath);
        }

        public static NSImage GetImage(string filename)
        {
            NSImage img = null;
            try
            {
                // The extension is stripped because ImageNamed resolves names on its own. A miss
                // is only logged at debug level, and null is returned.
                img = NSImage.ImageNamed(Path.GetFileNameWithoutExtension(filename));
                if (img == null)
                {
                    Log.Debug("GetResourceImage {0} Image is null", filename);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetResourceImage", Array.Empty<Object>());
            }
            return img;
        }

        public static NSImage GetResourceGifImage(string fileName, bool hdImage = true)
        {
            NSImage retVal = null;
            try
            {
                string tName = Path.GetFileNameWithoutExtension(fileName);
                string path = "";
                var ratio = NSScreen.MainScreen.BackingScaleFactor;
                if (hdImage)
                {
                    if (ratio == 2)
                    {
                        path = tName + "@2x.gif";
                    }
                    else
                    {
                        path = tName + ".gif";
                    }
                    // Only a candidate that exists in the bundle reaches ToImage as a full path.
                    // When it is missing, and always when hdImage is false, ToImage receives just
                    // the bare name.gif.
                    path = Path.Combine(NSBundle.MainBundle.ResourcePath, path);
                    if (!File.Exists(path))
                    {
                        path = tName + ".gif";
                    }
                }
                else
                {
                    path = tName + ".gif";
                }

                retVal = NSImage_Extension.ToImage(path, false);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetResourceGifImage", Array.Empty<Object>());
			}
			return retVal;
		}

        public static NSImage GetImageFromGroups(NSImage source, int index, int count)
        {
            // Treats source as a horizontal strip of count equal frames and returns frame index.
            // An image that fails IsValid yields null.
            if (!source.IsValid())
            {
                return null;
            }
            NSImage retVal = null;
            using (new NSAutoreleasePool())
            {
                try
                {
                    // retVal starts as an empty image, so a frame without positive width and
                    // height returns an empty NSImage rather than null.
                    retVal = new NSImage();
                    if (source != null)
                    {
                        // For example, a 300x40 strip with count 3 and index 1 gives a 100x40
                        // image copied from x = 100 to 200. index is not range-checked.
                        var width = source.Size.Width / count;
                        var height = source.Size.Height;
                        if (width > 0 && height > 0)
                        {
                            retVal = new NSImage(new CGSize(width, height));
                            var destRect = new CGRect(0, 0, width, height);
                            var imageRect = new CGRect(width * index, 0, width, height);
                            // Drawing between LockFocus and UnlockFocus renders into retVal:
                            // imageRect selects the source frame, and destRect fills the whole new
                            // image.
                            retVal.LockFocus();
                            using (var dic = new NSDictionary())
                            {
                                source.Draw(destRect, imageRect, NSCompositingOperation.Highlight, 1.0f, true, dic);
                            }
                            retVal.UnlockFocus();
                        }
                    }
                }
                catch (Exception ex)
					{
						Log.Warning(ex, "GetImageFromGroups", Array.Empty<Object>());
					}
			}
			return retVal;
		}

        #endregion
        #region html

        public static string GetHtmlResource(string fileName)
        {
            // Module pages live under views/module/ and business pages under biz/, both inside the
            // extended resource folder.
            return Path.Combine(Folder.ExtendResourceFolder, "views/module/" + fileName);
        }
        public static string GetBizHtmlResource(string fileName)
        {
            return Path.Combine(Folder.ExtendResourceFolder,"biz/"+ fileName);
        }

        public static string GetHtmlVersion(string file)
        {
            string ver = "";
            try
            {
                // A null or empty argument selects version.asp in the extended resource folder.
                // The version is the file's first line, and a missing or empty file yields an
                // empty string.
                string tFile = string.IsNullOrEmpty(file) ? Path.Combine(Folder.ExtendResourceFolder, "version.asp") : file;
                if (File.Exists(tFile))
                {
                    string[] t = File.ReadAllLines(tFile);
                    if (t.Length > 0)
                    {
                        ver = t[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetHtmlVersion", Array.Empty<Object>());
            }
            return ver;
        }

        public static void CheckHtmlResouce(EventHandler<ExecuteResultArgs> callBack)
        {
            // The work runs inside the delegate handed to ThreadManager. callBack is invoked from
            // there, only for a verified download; every failure path just logs.
            ThreadManager.Shares.Start("CheckHtmlResouce", () =>
            {
                try
                {
                    // The cached package takes priority. The copy shipped at Script/garrovik in
                    // the bundle is hashed only when no cache file exists. If neither exists,
                    // localHash stays empty, which forces a download.
                    string filePath = Path.Combine(Folder.ResourceCacheFolder, "garrovik");
                    string localHash = "";
                    if (!File.Exists(filePath))
                    {
                        filePath = ResourcesHelper.GetFile("Script", "garrovik");
                    }
                    if (File.Exists(filePath))
                    {
                        localHash = FileHelper.GetFileHash(filePath);
                    }


                    // The upgrade URL is filled from AirSetting's format string with the version
                    // number, the soft version and the device type.
                    var url = string.Format(AirSetting.UrlUpgradeWebPackage, Common.GetVersionNumber(), Common.GetSoftVersion(),AirHelper.Device_Type);

                    ExecuteResult result = WebHelper.Share.GetString(url);
                    if (result.NoError)
                    {

                        var json = JsonParser.ParseString(result.ToString());
                        // Only code 1 proceeds, and the reply's data object supplies the expected
                        // hash and the download url.
                        if (json.GetInt("code") == 1)
                        {
                            var resData = json.GetObject("data");
                            var serverHash = resData.GetString("hash", false);
                            url = resData.GetString("url", false);

                            //判斷本地 web 源碼是否存在和是否為最新
                            if (localHash.IsEmpty() || !localHash.Compare(serverHash))
                            {
                                if (!url.IsEmpty())
                                {
                                    string strTempFile = Path.Combine(Folder.ResourceCacheFolder, "garrovik");

                                    Log.Information("CheckHtmlResouce -> begin download resource");
                                    try
                                    {
                                        // The cache file is deleted before downloading. A failed
                                        // download therefore leaves no cached package, and the
                                        // next check falls back to the bundled copy.
                                        File.Delete(strTempFile);
                                        if (WebHelper.Share.DownloadFileForSync(url, strTempFile))
                                        {
                                            // 比較 hash 下載源碼是否正確，不符合則刪除
                                            if (File.Exists(filePath))
                                            {
                                                localHash = FileHelper.GetFileHash(strTempFile);
                                                // The downloaded file is reported only when its own
                                                // hash equals serverHash. Otherwise it is deleted.
                                                if (localHash.Compare(serverHash))
                                                {
                                                    Log.Information("CheckHtmlResouce -> download resource end");
                                                    callBack?.Invoke(null, new ExecuteResultArgs(strTempFile));
                                                }
                                                else
                                                {
                                                    strTempFile.DeleteFile();
                                                }
                                            }
                                        }

                                    }
                                    catch (IOException ioexp)
                                    {
                                        Log.Warning(ioexp, "CheckHtmlResouce", Array.Empty<Object>());
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed request only logs its return code and message, and callBack is
                        // not invoked.
                        Log.Information("CheckHtmlResouce-> Code={0},Message={1}", result.ReturnCode, result.Message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "CheckHtmlResouce", Array.Empty<Object>());
                }
            }, null);
        }

        #endregion
        #region String

        public static string GetString(string key)
        {
            return GetString(key, AirConfig.Share.CurrentUILanguage);
        }

        public static string GetString(string key, string locale)
        {
            string Str = key;
            try
            {
                var lprojPath = NSBundle.MainBundle.PathForResource(locale, "lproj");

                // Fallback order: the locale's .lproj, then en.lproj if the locale folder is
                // missing or cannot be opened. With no bundle at all, the key itself is returned.
                NSBundle targetBundle = lprojPath is null
                    ? NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en", "lproj"))
                    : NSBundle.FromPath(lprojPath) ??
                      NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en", "lproj"));

                if (targetBundle is not null)
                {
                    // With an empty table name the lookup reads Localizable.strings, and a missing
                    // key comes back as the key. The result is trimmed, so surrounding whitespace
                    // in translations is dropped.
                    Str = targetBundle.LocalizedString(key, "", "");
                }
            }
            catch (Exception exp)
            {
                Log.Warning("error={0},locale={1},key={2}", exp.ToString(), locale, key);
            }

            return Str.Trim();
        }

        public static string GetBusinessString(string key)
        {
            return GetBusinessString(key, AirConfig.Share.CurrentUILanguage);
        }
        public static string GetBusinessString(string key, string locale)
        {
            string Str = key;
            try
            {
                // Business strings come from a separate locale-business.lproj (for example,
                // fr-business.lproj for "fr"), with en-business.lproj as the fallback.
                var lprojPath = NSBundle.MainBundle.PathForResource(string.Format("{0}-business", locale), "lproj");
                NSBundle targetBundle = lprojPath is null
                    ? NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en-business", "lproj"))
                    : NSBundle.FromPath(lprojPath) ??
                      NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en-business", "lproj"));
                if (targetBundle is not null)
                {
                    Str = targetBundle.LocalizedString(key, "", "");
                }
            }
            catch (Exception exp)
            {
                Log.Warning("error={0},locale={1},key={2}", exp.ToString(), locale, key);
            }

            return Str.Trim();
        }
        #endregion


    }
}
