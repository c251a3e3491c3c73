/*
 * Resolves the application's well-known folders. Each property getter both returns a path and
 * calls CreateFolder on it first. Most paths hang off DocumentFolder, under Library/Application
 * Support/GarroVik below the user's documents folder. Others come from the app bundle, the temp
 * directory or the user's Downloads folder. CreateFolder swallows failures, so a returned path may
 * still not exist. CheckFolder instead builds a path one segment at a time and reports whether it
 * exists afterwards.
 */
using System;
using System.IO;
using Foundation;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// 
	/// application folder path structure:
	/// <doc>
	/// ├── Cache
	/// │   ├── AppImage				(cached application icon)
	/// │   ├── DevImage					(cached group icon)
	/// │   └── Resource				(common and update resource cache folder)
	/// └── PublicStaging				(download folder)
	/// </doc>
	/// 
	/// </summary>
	public sealed class Folder
	{
		/// <summary>
		/// 资源文件夹
		/// </summary>
		static public string ExtendResourceFolder {
			get {
				// The bundle's resource path gains an 'extend/' subfolder with a trailing slash.
				var resourceFolderPath = NSBundle.MainBundle.ResourcePath + "/extend/";
				CreateFolder(resourceFolderPath);
				return resourceFolderPath;
			}
		}
		
		// Application Cache folder
		static public string CacheFolder
		{
			get
			{
				// DocumentFolder has no trailing slash, so this yields ".../GarroVik/Cache/".
				// CreateDirectory also makes any missing parents.
				var folderpath = string.Format("{0}/Cache/",DocumentFolder);
				CreateFolder(folderpath);
				return folderpath;
			}
		}
		
		static public string CacheAppImageFolder
		{
			get
			{
				var folderPath = string.Format("{0}/Cache/AppImage/",DocumentFolder);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		static public string CacheDeviceImageFolder
		{
			get
			{
				var folderPath = string.Format("{0}/Cache/DevImage/",DocumentFolder);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		static public string CacheImageFolder
		{
			get
			{
				var folderPath = string.Format("{0}/Cache/CtImage/",DocumentFolder);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		static public string CachePersonImageFolder
		{
			get
			{
				var folderPath = string.Format("{0}/Cache/PImage/",DocumentFolder);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		static public string CacheResourceFolder
		{
			get
			{
				var folderPath = string.Format("{0}/Cache/Resource/",DocumentFolder);
				CreateFolder(folderPath);
				return folderPath;
			}
		}

		
		
		static public string TempFolder {
			get {
				// GetTempPath returns a path ending in a separator, so none is inserted before
				// GarroVik.
				var folderPath = string.Format ("{0}GarroVik/", System.IO.Path.GetTempPath ());
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		//ApplicationDocument Folder
		static public string ExceptionFolder {
			get {
				// Any trailing slash on the documents path is trimmed and exactly one is added, so
				// the format yields a single separator. Unlike most folders here, this result has
				// no trailing slash.
				var system = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments) .TrimEnd (new char[]{'/'}) + "/";
				var folderPath = string.Format ("{0}Library/Application Support/GarroVik/Exception", system);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		//ApplicationDocument Folder
		static public string DocumentFolder {
			// Recomputed and re-checked on every access, so each getter built on it also checks
			// this directory again.
			get {
				var system = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments) .TrimEnd (new char[]{'/'}) + "/";
				var folderPath = string.Format ("{0}Library/Application Support/GarroVik", system);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		
		static public string UpdateFolder {
			get {
				// Path.Combine supplies the separator, giving DocumentFolder/Update with no
				// trailing slash.
				var folderPath = System.IO.Path.Combine (DocumentFolder, "Update");
				CreateFolder(folderPath);
				return folderPath;
			}
		}

		// The web operation log's folder (AirLogDB); it ends in "/", as AirLogDB appends the file name.
		static public string UELogFolder {
			get {
				var folderPath = string.Format ("{0}/UELog/", DocumentFolder);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		
		/// <summary>
		/// 获取联系人文件夹
		/// </summary>
		/// <value>The contact folder.</value>
		static public string ContactFolder {
			get {
				// CacheFolder already ends in '/', so the result contains '//' before 'ct' and has
				// no trailing slash.
				var folderPath = string.Format ("{0}/ct", CacheFolder);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		
		static public string DownloadFolder {
			get {
				var folderPath = string.Format ("{0}/PublicStaging/", DocumentFolder);
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		static public string UserDownloadFolder {
			get {
                // With tilde expansion on, the first entry is the absolute path of the user's
                // Downloads folder; 'GarroVik' is appended without a trailing slash.
                var path = NSSearchPath.GetDirectories(NSSearchPathDirectory.DownloadsDirectory, NSSearchPathDomain.User, true)[0];
                path += "/GarroVik";
                CreateFolder(path);
                return path;
			}
		}
		
		static public string SystemDownloadFolder {
			get {
				var folderPath = NSSearchPath.GetDirectories (NSSearchPathDirectory.DownloadsDirectory, NSSearchPathDomain.User, true) [0];
				CreateFolder(folderPath);
				return folderPath;
			}
		}
		
		
		/// <summary>
		/// Returns true when the path exists once the work is done and false otherwise, including
		/// when an exception is caught.
		/// </summary>
		static public bool CheckFolder(string path)
		{
			var hasSuccessed = false;
			try {
				if (!System.IO.Directory.Exists(path))
				{
					// Splitting drops empty segments, so '/a//b/' becomes [a, b]. Each prefix is
					// rebuilt and given a leading '/' unless it starts with '~', yielding '/a' and
					// then '/a/b'.
					var fullpath = path.Replace("//", @"/").Split(
						new [] { '/' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 1;i<=fullpath.Length;i++) {
						var pathStr = string.Join("/",fullpath,0,i);
						if (!pathStr.StartsWith("~") && !pathStr.StartsWith("/")) {
							pathStr = "/"+pathStr;
						}
						if (!string.IsNullOrEmpty(pathStr)) {
							// A bare '~' prefix is never created. Missing prefixes are created one
							// at a time and their failures ignored, because the final Exists check
							// on the original path decides the result.
							if ((pathStr != "~") && (!Directory.Exists(pathStr)))
							{
								try	     {
									Directory.CreateDirectory(pathStr);
								}
								catch { }
							}
						}
					}
					hasSuccessed = System.IO.Directory.Exists(path);
				}
				else
				{
					hasSuccessed = true;
				}
			}
			catch(Exception ex){
				Console.WriteLine("Folder.CheckFolder.ex = "+ ex.Message);
			}
			
			return hasSuccessed;
		}
		
		/// <summary>
		/// 目录为空则创建目录
		/// </summary>
		/// <param name="folderPath">Folder path.</param>
		static public void CreateFolder(String folderPath)
		{
			try {
				if (!Directory.Exists(folderPath)) {
					Directory.CreateDirectory(folderPath);
				}
			}
			catch { }
		}

	}
}
