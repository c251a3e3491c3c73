using System;
using System.IO;
using Foundation;

namespace SeldeVia
{
    /// <summary>
    /// The app's folders. Those that quameVik.CoreFoundation.Folder already has come from it;
    /// every folder getter creates its folder and ends in "/" where the callers append names.
    /// </summary>
    public static class Folder
    {
        public static string DocumentFolder
        {
            get { return quameVik.CoreFoundation.Folder.DocumentFolder; }
        }

        /// <summary>
        /// The document folder with a trailing "/".
        /// </summary>
        public static string AppFolder
        {
            get { return DocumentFolder + "/"; }
        }

        public static string ExceptionFolder
        {
            get { return quameVik.CoreFoundation.Folder.ExceptionFolder; }
        }

        /// <summary>
        /// The user's Downloads folder, with a trailing "/".
        /// </summary>
        public static string DownloadFolder
        {
            get { return quameVik.CoreFoundation.Folder.SystemDownloadFolder + "/"; }
        }

        /// <summary>
        /// The user's Documents folder.
        /// </summary>
        public static string SystemDocumentFolder
        {
            get { return NSSearchPath.GetDirectories(NSSearchPathDirectory.DocumentDirectory, NSSearchPathDomain.User, true)[0]; }
        }

        /// <summary>
        /// The user's Pictures folder.
        /// </summary>
        public static string SystemPictureFolder
        {
            get { return NSSearchPath.GetDirectories(NSSearchPathDirectory.PicturesDirectory, NSSearchPathDomain.User, true)[0]; }
        }

        /// <summary>
        /// The default screenshot folder: the user's Documents folder.
        /// </summary>
        public static string DocFolder
        {
            get { return SystemDocumentFolder; }
        }

        public static string ExtendResourceFolder
        {
            get { return quameVik.CoreFoundation.Folder.ExtendResourceFolder; }
        }

        public static string TempFolder
        {
            get { return quameVik.CoreFoundation.Folder.TempFolder; }
        }

        public static string UpdateFolder
        {
            get { return quameVik.CoreFoundation.Folder.UpdateFolder; }
        }

        public static string ContactFolder
        {
            get { return quameVik.CoreFoundation.Folder.ContactFolder; }
        }

        public static string CacheResourceFolder
        {
            get { return quameVik.CoreFoundation.Folder.CacheResourceFolder; }
        }

        /// <summary>
        /// The same folder as CacheResourceFolder.
        /// </summary>
        public static string ResourceCacheFolder
        {
            get { return CacheResourceFolder; }
        }

        public static string AppImageCacheFolder
        {
            get { return quameVik.CoreFoundation.Folder.CacheAppImageFolder; }
        }

        public static string DeviceImageCacheFolder
        {
            get { return quameVik.CoreFoundation.Folder.CacheDeviceImageFolder; }
        }

        public static string PersonImageCacheFolder
        {
            get { return quameVik.CoreFoundation.Folder.CachePersonImageFolder; }
        }

        public static string ContactImageCacheFolder
        {
            get { return quameVik.CoreFoundation.Folder.CacheImageFolder; }
        }

        public static string PhotoThumbnailCacheFolder
        {
            get { return CacheSubFolder("PhotoThumbnail"); }
        }

        public static string PhotoPrevViewCacheFolder
        {
            get { return CacheSubFolder("PhotoPreview"); }
        }

        public static string CacheScreenShot
        {
            get { return CacheSubFolder("ScreenShot"); }
        }

        /// <summary>
        /// The device's own cache folder, without a trailing "/".
        /// </summary>
        public static string GetCacheFolder(string deviceId)
        {
            var folderPath = quameVik.CoreFoundation.Folder.CacheFolder + deviceId;
            CreateFolder(folderPath);
            return folderPath;
        }

        /// <summary>
        /// The path of the named folder inside the parent; it is not created here.
        /// </summary>
        public static string GetChildFolder(string parent, string name)
        {
            return Path.Combine(parent, name);
        }

        public static string LogsFolder
        {
            get
            {
                var folderPath = Path.Combine(DocumentFolder, "Logs") + "/";
                CreateFolder(folderPath);
                return folderPath;
            }
        }

        /// <summary>
        /// The settings file that IniClass reads and writes.
        /// </summary>
        public static string ConfigIniFile
        {
            get { return Path.Combine(DocumentFolder, "Config.ini"); }
        }

        /// <summary>
        /// Whether this app is the edition that RunType names, by its bundle name.
        /// </summary>
        public static bool IsGarroVikCast
        {
            get { return Common.GetApplicationName() == RunType.GarroVikCast.ToString(); }
        }

        public static bool IsGarroVikBusiness
        {
            get { return Common.GetApplicationName() == RunType.GarroVikBusiness.ToString(); }
        }

        /// <summary>
        /// Creates the folder and any missing parents; true when it exists afterwards.
        /// </summary>
        public static bool CreateFolder(string folderPath)
        {
            return quameVik.CoreFoundation.Folder.CheckFolder(folderPath);
        }

        /// <summary>
        /// Deletes the files and subfolders in the folder and keeps the folder.
        /// </summary>
        public static void ClearFolder(string folderPath)
        {
            try
            {
                var folder = new DirectoryInfo(folderPath);
                if (!folder.Exists)
                    return;
                foreach (var file in folder.GetFiles())
                    file.Delete();
                foreach (var sub in folder.GetDirectories())
                    sub.Delete(true);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "Folder.ClearFolder");
            }
        }

        private static string CacheSubFolder(string name)
        {
            var folderPath = quameVik.CoreFoundation.Folder.CacheFolder + name + "/";
            CreateFolder(folderPath);
            return folderPath;
        }
    }
}
