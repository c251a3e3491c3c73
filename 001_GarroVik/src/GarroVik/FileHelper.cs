/*
 * Static file-system helpers for cache and log cleanup, size text, recursive listing with byte
 * totals, MD5 file hashing, unique file names and file-name cleanup. The public Delete* methods
 * all go through deleteForFolder. For some folders it removes the whole tree through
 * ClearDirectory; for the others it deletes only top-level files older than
 * AirConfig.Share.SmallestCacheDays. GetChildrenPath and GetFileName query NSFileManager, while
 * the other helpers use System.IO. No state is kept between calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using SeldeVia;

using Foundation;




namespace GarroVik
{
    public struct FileHelper
    {
        public static void DeletePhotoThumbnailCacheFolder()
        {
            deleteForFolder(Folder.PhotoThumbnailCacheFolder);
        }

        public static void DeletePhotoPrevViewCacheFolder()
        {
            deleteForFolder(Folder.PhotoPrevViewCacheFolder);
        }

        /// <summary>
        /// The log and extension-resource folders are removed entirely, folder included, while the
        /// cache folders keep their recent files.
        /// </summary>
        public static void DeleteLogFolder()
        {
            deleteForFolder(Folder.LogsFolder, true);
        }

        public static void DeleteContactImageCacheFolder()
        {
            deleteForFolder(Folder.ContactImageCacheFolder);
        }

        public static void DeleteExtendResourceFolder()
        {
            deleteForFolder(Folder.ExtendResourceFolder, true);
        }

        public static void DeletePersonImageCacheFolder()
        {
            deleteForFolder(Folder.PersonImageCacheFolder);
        }
        /// <summary>
        /// With deletePath true, ClearDirectory deletes the tree and folderName itself. With false,
        /// only files directly inside the folder are considered and subfolders stay. A folder that
        /// does not exist is left alone.
        /// </summary>
        static void deleteForFolder(String folderName, bool deletePath = false)
        {
            if (Directory.Exists(folderName))
            {
                if (deletePath)
                {
                    ClearDirectory(folderName);
                    return;
                }
                String[] cachefile = Directory.GetFiles(folderName);

                if (cachefile.Length != 0)
                {
                    // Age is counted in whole days since creation, and a file must be strictly
                    // older than the limit. With a limit of 3, a file created 3 days and 20 hours
                    // ago (Days = 3) stays, and one at 4 days is deleted.
                    DateTime now = DateTime.Now;
                    foreach (String path in cachefile)
                    {
                        FileInfo fi = new FileInfo(path);

                        if ((now - fi.CreationTime).Days > AirConfig.Share.SmallestCacheDays)
                        {
                            path.DeleteFile();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Uses decimal units (1000, not 1024) with one decimal in the current culture. For
        /// example, 1,500,000 gives "1.5 MB", and 999 gives "999B" with no space. Negative sizes
        /// fall to the bytes branch.
        /// </summary>
        public static String FormatFileSize(Int64 lngsize)
        {
            String size = "";
            if (lngsize >= 1000000000)
            {
                size = String.Format("{0:F1} GB", (lngsize / 1000000000.0));
            }
            else if (lngsize >= 1000000)
            {
                size = String.Format("{0:F1} MB", (lngsize / 1000000.0));
            }
            else if (lngsize >= 1000)
            {
                size = String.Format("{0:F1} KB", (lngsize / 1000.0));
            }
            else
            {
                size = lngsize.ToString("D") + "B";
            }
            return size;
        }

        public static String FormatFileSizeForSpeed(Int64 lngsize)
        {
            String size = "";
            if (lngsize >= 1000000000)
            {
                size = (lngsize / 1000000000).ToString("F1") + "GB";
            }
            else if (lngsize >= 1000000)
            {
                size = (lngsize / 1000000).ToString("F1") + "MB";
            }
            else if (lngsize >= 1000)
            {
                // The KB branch shows a whole number, so 2,500 becomes "2KB".
                size = (lngsize / 1000).ToString("D") + "KB";
            }
            else
            {
                size = lngsize.ToString("D") + "B";
            }
            return size;
        }



        /// <summary>
        /// Depth-first walk that appends relative paths to lstPath and returns the total bytes of
        /// every file reached. Each directory adds its own entry before its contents. Called on
        /// "/a" holding "b/c.txt" with an empty parentPath, the list grows by "a", "a/b",
        /// "a/b/c.txt". Directories add no bytes.
        /// </summary>
        public static Int64 GetChildrenPath(ref System.Collections.Generic.List<string> lstPath, String path, String parentPath)
        {
            Int64 nSize = 0;
            var di = new System.IO.DirectoryInfo(path);
            String child = parentPath.IsEmpty() ? di.Name : Path.Combine(parentPath, di.Name);
            lstPath.Add(child);

            NSError errNS;
            NSFileManager fileMng = NSFileManager.DefaultManager;
            String[] pathArray = fileMng.GetDirectoryContent(path, out errNS);
            // If listing fails, the directory's own entry stays in lstPath, but it contributes no
            // children and 0 bytes.
            if (errNS == null)
            {
                foreach (String sub in pathArray)
                {
                    String fullSubPath = Path.Combine(path, sub);
                    // Under /Volumes, an entry named Applications (any case) is skipped together
                    // with its whole subtree.
                    if (fullSubPath.StartsWith("/Volumes", StringComparison.OrdinalIgnoreCase))
                    {
                        if (String.Compare(sub, "Applications", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            continue;
                        }
                    }

                    bool dir = false;
                    // Entries that FileExists does not report are skipped; dir decides between
                    // recursing and adding the file length.
                    if (fileMng.FileExists(fullSubPath, ref dir))
                    {

                        if (dir)
                        {
                            nSize += GetChildrenPath(ref lstPath, fullSubPath, child);
                        }
                        else
                        {
                            nSize += new System.IO.FileInfo(fullSubPath).Length;

                            lstPath.Add(Path.Combine(child, sub));
                        }
                    }
                }
            }
            return nSize;
        }
        public static String GetFileHash(String strFileName)
        {
            using (FileStream fullImage = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new MD5CryptoServiceProvider().ComputeHash(fullImage).ToHexString();
            }

        }

        public static String GetFileHash(string fileName, long maxLength)
        {
            Byte[] bts = null;

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // Files shorter than maxLength are hashed in full; otherwise only the first
                // maxLength bytes are hashed, so large files sharing that prefix hash alike.
                if (fs.Length < maxLength)
                {
                    bts = md5.ComputeHash(fs);
                }
                else
                {
                    byte[] data = new byte[maxLength];
                    fs.Read(data, 0, data.Length);
                    bts = md5.ComputeHash(data);
                }
            }

            return bts == null ? "" : bts.ToHexString();
        }

        /// <summary>
        /// Adds _1, _2, and so on before the extension until no such path exists. If "a.txt" and
        /// "a_1.txt" exist, the result is "a_2.txt".
        /// </summary>
        public static String GetFileName(String file)
        {
            int count = 1;
            String wfile = file;

            int dotIndex = file.LastIndexOf('.');
            string wext = string.Empty;
            string wfileTitle = file;
            if (dotIndex > 0)
            {
                wext = file.Substring(dotIndex);
                wfileTitle = file.Substring(0, dotIndex);
            }

            NSFileManager fileMng = NSFileManager.DefaultManager;
            while (fileMng.FileExists(wfile))
            {
                wfile = wfileTitle + string.Format("_{0}", count) + wext;
                count++;
            }
            return wfile;
        }


        public static String RemoveInvalidChars(String value)
        {
            var invalid = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            // Regex.Escape keeps the invalid characters literal inside the character class; ':' is
            // also removed explicitly.
            value = new Regex(string.Format("[{0}]", Regex.Escape(invalid))).Replace(value, "").Replace(":", "");
            return value;
        }

        /// <summary>
        /// Clears subfolders first, then files, then removes the empty folder. An exception stops
        /// the work at that level and only reaches the console, which can leave a partly deleted
        /// tree without telling the caller.
        /// </summary>
        public static void ClearDirectory(string dirname)
        {
            try
            {
                string[] dirs = Directory.GetDirectories(dirname);
                if (dirs.Length > 0)
                {
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        FileHelper.ClearDirectory(dirs[i]);
                    }
                }
                string[] files = Directory.GetFiles(dirname);
                if (files.Length > 0)
                {
                    for (int j = 0; j < files.Length; j++)
                    {
                        File.Delete(files[j]);
                    }
                }
                Directory.Delete(dirname);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
