/*
 * Loads and caches resource images for Mono code. The static constructor maps each resource file's
 * base name to its extension. GetImagePath uses that map to build a full path, adding "@2x" when
 * the main screen's backing scale is 2. GetImage reads from a shared cache or from disk, falls
 * back to the file without "@2x", and then to a named bundle image. GetImageByIndex cuts one
 * equal-width frame out of a horizontal strip and caches it under its own key. Exceptions are
 * logged rather than thrown.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Collections.Generic;

using AppKit;
using Foundation;
using ObjCRuntime;
using ImageIO;
using CoreGraphics;

namespace quameVik.CoreModule
{
    /** MyResource
	 *  提供给Mono的资源文件读取类
	 */
    public static class MyResource
    {
        // Members --------
        private static object mLockResource;
        // resName - resImage
        private static Dictionary<string, NSImage> mDictResource;
        // fileName, extName
        private static Dictionary<string, string> mDictNameAndExt;

        // Construction--------
        static MyResource()
        {
            // The private GetImage locks on this object while it reads and writes mDictResource.
            mLockResource = new object();
            mDictResource = new Dictionary<string, NSImage>();
            mDictNameAndExt = new Dictionary<string, string>();

            // Only the top level of the resource folder is scanned. If two files share a base
            // name, whichever is enumerated last sets the extension.
            string[] arrfile = Directory.GetFiles(Folder.ResourceFolder);
            foreach (string file in arrfile)
            {
                string resName = Path.GetFileNameWithoutExtension(file);
                string extName = Path.GetExtension(file);
                mDictNameAndExt[resName] = extName;
            }
        }

        // 获取资源文件的路径
		public static string GetImagePath(string resName, string resDir = "")
        {
            string imgFile = string.Empty;
            if (string.IsNullOrEmpty(resDir))
            {
                resDir = Folder.ResourceFolder;
            }

            string resNameNew = Path.GetFileNameWithoutExtension(resName);
            string extName = Path.GetExtension(resName);
            if (NSScreen.MainScreen.BackingScaleFactor == (nfloat)2.0f)
            {
                resNameNew += "@2x";
            }
            // The map is looked up by the caller's resName, not resNameNew, so the added "@2x"
            // does not affect finding the extension. An explicit extension in resName is kept as
            // given.
            if (string.IsNullOrEmpty(extName) && mDictNameAndExt.ContainsKey(resName))
            {
                extName = mDictNameAndExt[resName];
            }

            imgFile = Path.Combine(resDir, resNameNew + extName);

            return imgFile;
        }

        // 获取资源文件对应的Image对象
        public static NSImage GetImage(string resName)
        {
            string imgFile = GetImagePath(resName, string.Empty);
            // A null second argument makes the private overload look the image up instead of
            // storing one.
            NSImage resImage = GetImage(imgFile, null);
            if (resImage == null) {
                resImage = GetImageNamed(resName);
            }
            return resImage;
        }

        private static NSImage GetImage(string imgFile, NSImage srcImage)
        {
            NSImage resImage = null;
            lock (mLockResource)
            {
                try
                {
                    if (srcImage != null)
                    {
                        mDictResource[imgFile] = srcImage;
                        resImage = srcImage;
                    }
                    else if (mDictResource.ContainsKey(imgFile))
                    {
                        resImage = mDictResource[imgFile];
                    }
                    else if (File.Exists(imgFile))
                    {
                        resImage = new NSImage(imgFile);
                        if (resImage != null)
						{
                            mDictResource[imgFile] = resImage;
                        }
                    }
                    else
                    {
                        imgFile = imgFile.Replace("@2x", string.Empty);
                        if (File.Exists(imgFile))
                        {
                            resImage = new NSImage(imgFile);
                            if (resImage != null)
                            {
                                mDictResource[imgFile] = resImage;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
					Common.LogException(ex.ToString(), "MyResource.GetImage");
                }
            }

            return resImage;
        }

        public static NSImage GetImageNamed(string resName)
        {
            NSImage resImage = null;
            try
            {
                // NSImage.ImageNamed looks the image up by its name without an extension.
                resImage = NSImage.ImageNamed(Path.GetFileNameWithoutExtension(resName));
            }
            catch (Exception ex)
            {
				Common.LogException(ex.ToString(), "MyResource.GetImageNamed");
            }

            return resImage;
        }

        public static NSImage GetImageByIndex(string resName, int index, int totalCount)
        {
            NSImage resImage = null;
            try
            {
                // 生成缓存key
                string resImgKey = GetImagePath(resName, string.Empty) + "." + index;
                // 从缓存字典中查找, 如果有直接返回
                if (mDictResource.ContainsKey(resImgKey))
                {
                    resImage = mDictResource[resImgKey];
                }
                else
                {
                    // 如果没有对应的图片, 则需要生成新的图
                    NSImage srcImage = GetImage(resName);
                    // A source 400 points wide with totalCount 4 gives 100-point frames; index 2
                    // reads the source from x = 200.
                    resImage = new NSImage(
                        new CGSize(srcImage.Size.Width / totalCount, srcImage.Size.Height));

                    // 截取将要显示的部分图
                    resImage.LockFocus();
                    CGRect imgRectDst = new CGRect(0, 0, resImage.Size.Width, resImage.Size.Height);
                    CGRect imgRectSrc = new CGRect(resImage.Size.Width * index, 0, resImage.Size.Width, resImage.Size.Height);
                    srcImage.DrawInRect(
                        imgRectDst, imgRectSrc,
                        NSCompositingOperation.SourceOver, 1.0f);
                    resImage.UnlockFocus();
                    // 保存到缓存里
                    GetImage(resImgKey, resImage);
                }
            }
            catch (Exception ex)
            {
				Common.LogException(ex.ToString(), "MyResource.GetImageByIndex");
			}

            return resImage;
        }
    }
}
