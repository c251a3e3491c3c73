/*
 * Locates bundled files and images, picks Retina (@2x) variants by screen scale, reads localized
 * strings from .lproj bundles and keeps a downloaded web-resource package matched to the server's
 * copy. CheckHtmlResouce hashes the cached package, or the bundled copy when no cache exists. It
 * then asks the upgrade service for the current hash and URL, downloads and verifies a new package
 * only when the hashes differ, and passes its path to the callback. Failures at each step are
 * logged and swallowed, so callers get empty strings, nulls or no callback instead of exceptions.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using AppKit;
using quameVik.CoreFoundation;
namespace GarroVik
{
    public static class tbResources
    {
        public static string GetResourceImageFile(string filename)
        {
            return GetResourceImageFile(Foundation.NSBundle.MainBundle.ResourcePath, filename);
        }

        public static string GetResourceImageFile(string path, string filename)
        {
            string withoutext = Path.GetFileNameWithoutExtension(filename);
            string ext = Path.GetExtension(filename);
            if (NSScreen.MainScreen.BackingScaleFactor == 2) // Retina
            {
                withoutext = withoutext + "@2x";
            }
            return Path.Combine(path, withoutext + ext);
        }

        public static string GetResourceFile(string subPath, string filename)
        {
            // Both parts are joined into one relative segment, so ("Script", "garrovik") gives
            // ResourcePath/Script/garrovik.
            return Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath,string.Format("{0}/{1}", subPath, filename));
        }

        public static NSImage GetResourceImage(string filename)
        {
            NSImage img = null;
            try
            {
                // ImageNamed is given the name without its extension, so "icon.png" is looked up
                // as "icon"; a lookup that finds nothing is logged and returns null.
                img = NSImage.ImageNamed(Path.GetFileNameWithoutExtension(filename));

                if (img == null)
                {
                    Log.Information("GetResourceImage {0} Image is null", filename);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetResourceImage");
            }

            return img;
        }

        public static NSImage GetResourceGifImage(string filenameWithoutExtension)
        {
            NSImage img = null;
            try
            {
                string filename = filenameWithoutExtension;
                float value = (float)NSScreen.MainScreen.BackingScaleFactor;
                if (value == 2)
                {
                    filename += "@2x.gif";
                }
                else
                {
                    filename += ".gif";
                }

                img = Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath, filename).ToImage();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetResourceGifImage");
            }

            return img;
        }

        public static string GetHtmlResource(string fileName)
        {
            return Path.Combine(Folder.ExtendResourceFolder, "views/module/" + fileName);
        }

        public static string GetHtmlVersion(string file)
        {
            string phpVer = string.Empty;

            try
            {
                // A null or empty argument falls back to version.asp in the extend resource
                // folder. Only the first line is returned, and a missing or empty file yields an
                // empty string.
                string path = !string.IsNullOrEmpty(file) ? file : Path.Combine(Folder.ExtendResourceFolder, "version.asp");

                if (File.Exists(path))
                {
                    var lineContents = File.ReadAllLines(path);
                    if (lineContents.Length > 0)
                    {
                        phpVer = lineContents[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetHtmlVersion");
            }

            return phpVer;
        }

        public static void CheckHtmlResouce(EventHandler<ExecuteResultArgs> callBack)
        {
            ThreadStart ts = () =>
            {
                try
                {
                    // The downloaded cache is preferred; the copy bundled under Script is hashed
                    // only when no cache file exists.
                    string cacheFile = Path.Combine(SeldeVia.Folder.ResourceCacheFolder, "garrovik");

                    string localHashCode = string.Empty;
                    //检查本地缓存是否存在
                    if (!File.Exists(cacheFile))
                        cacheFile = tbResources.GetResourceFile("Script", "garrovik");

                    // If neither file exists, localHashCode stays empty, which forces the download
                    // branch below.
                    if (File.Exists(cacheFile))
                        localHashCode = FileHelper.GetFileHash(cacheFile);

                    string url = string.Format(AirSetting.UrlUpgradeWebPackage
                        , Common.GetVersionNumber()
                        , Common.GetSoftVersion()
                        , AirHelper.Device_Type);

                    ExecuteResult result = WebHelper.Share.GetString(url);
                    // Code 0 means the request itself succeeded; the service's own JSON "code"
                    // must then be 1 before its data object is read.
                    if (result.Code == 0)
                    {
                        var json = JsonParser.ParseString(result.ToString());
                        if (json.GetInt("code") == 1)
                        {
                            var resultObject = json.GetObject("data");

                            string serverHashcode = resultObject.GetString("hash");
                            url = resultObject.GetString("url");

                            //缓存文件是否存在 存在 && 是否有效
                            if (localHashCode.IsEmpty() || !LocalizationExtensions.Compare(localHashCode, serverHashcode))
                            {
                                if (!url.IsEmpty())
                                {
                                    string htmlZipFilePath = Path.Combine(SeldeVia.Folder.ResourceCacheFolder, "garrovik");

                                    Log.Information("CheckHtmlResouce -> begin download resource");
                                    try
                                    {
                                        // The existing cached package is removed before
                                        // downloading, so the file at that path afterwards can
                                        // only be the new download.
                                        File.Delete(htmlZipFilePath);
                                        if (Http.Instance.DownloadFileForSync(url, htmlZipFilePath) && File.Exists(cacheFile))
                                        {
                                            // The downloaded file is hashed again and accepted
                                            // only if it matches the server hash; a mismatch
                                            // deletes it, so the next check finds no cache.
                                            localHashCode = FileHelper.GetFileHash(htmlZipFilePath);
                                            if (LocalizationExtensions.Compare(localHashCode, serverHashcode))
                                            {
                                                Log.Information("CheckHtmlResouce -> download resource end");

                                                if (callBack != null)
                                                {
                                                    // The callback runs on the worker thread with a null
                                                    // sender and receives the path of the verified
                                                    // package.
                                                    callBack(null, new ExecuteResultArgs(htmlZipFilePath));
                                                }
                                            }
                                            else
                                            {
                                                LocalizationExtensions.DeleteFile(htmlZipFilePath);
                                            }
                                        }
                                    }
                                    catch (IOException ex)
                                    {
                                        Log.Warning(ex, "CheckHtmlResouce");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Information("CheckHtmlResouce-> Code={0},Message={1}", result.Code, result.Message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "CheckHtmlResouce");
                }
            };
            // The check is handed to ThreadManager as a delegate; nothing in it runs in the body
            // of this method itself.
            ThreadManager.ShareInstance.Add("CheckHtmlResouce", ts);
        }

        public static string GetLocalStrings(string key)
        {
            return GetLocalStrings(key, AirConfig.Instance.CurrentUILanguage);
        }

        public static string GetLocalStrings(string key, string locale)
        {
            string resultStr = key;
            try
            {
                // A locale such as "fr" resolves to fr.lproj; if that bundle cannot be loaded,
                // en.lproj is used, and if neither loads, the key itself is returned.
                string path = Foundation.NSBundle.MainBundle.PathForResource(locale, "lproj");
                Foundation.NSBundle bundle = Foundation.NSBundle.FromPath(path) ?? Foundation.NSBundle.FromPath(Foundation.NSBundle.MainBundle.PathForResource("en", "lproj"));
                if (bundle != null)
                {
                    resultStr = bundle.LocalizedString(key, string.Empty, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Log.Warning("error={0},locale={1},key={2}", ex.ToString(), locale, key);
            }

            // The result is trimmed, so leading or trailing whitespace in a localized string or in
            // the fallback key is dropped.
            return resultStr.Trim();
        }
    }
}
