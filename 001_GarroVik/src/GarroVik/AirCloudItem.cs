/*
 * Describes one remote file to back up, built from a JSON entry with filepath, size, modified_time
 * and rootPath, and works out its local path under the backup folder. Remote directories are
 * flattened into one folder name joined by underscores, and '..' segments are dropped. The object
 * also carries the transfer state, the server MD5 and an AirCloudDownItem whose resume files are
 * named after LocalFilePath.
 */
using System;
using System.Text;
using Foundation;
using System.IO;
namespace GarroVik
{
	public class AirCloudItem : NSObject
	{
		public string FilePath { get; set; }
		public string LocalFilePath { get; set; }
		public string RootPath { get; set; }
		public string MD5 { get; set; }
		public long Size { get; set; }
		public long ModifiedTime { get; set; }
		public AirCloudStateEnum State { get; set; }
		public AirCloudAdapter Adapter { get; set; }
		public AirCloudDownItem DownItem { get; set; }
		public AirCloudItemType ItemType { get; set; }

		/// <summary>
		/// get isUse go breakpoint
		/// </summary>
		public bool UseBreakpoint
		{
			get
			{
				if (!_useBreakpoint.HasValue)
				{
					// By default resuming is on only for files of at least 20 MiB (20,971,520
					// bytes); the response handler can switch it off.
					_useBreakpoint = Size >= (1024 * 1024 * 20);
				}
				return _useBreakpoint.Value;
			}
			set
			{
				_useBreakpoint = value;
			}
		}
		bool? _useBreakpoint = null;

		public AirCloudItem(AirCloudAdapter adapter, JsonObject json, AirCloudItemType itemType, string backupPath)
		{
			this.ItemType = itemType;
			this.Adapter = adapter;
			this.State = AirCloudStateEnum.None;
			if (json != null)
			{
				this.FilePath = json.GetString("filepath");  
				this.Size = json.GetLong("size");
				this.ModifiedTime = json.GetLong("modified_time");
				this.RootPath = json.GetString("rootPath");
				// A root that Compare reports equal to the file path is treated as no root.
				if (RootPath.Compare(FilePath))
				{
					RootPath = "";
				}
				LocalFilePath = Path.Combine(backupPath, removeParentSegments(getShortFilePath()));
			}
			DownItem = new AirCloudDownItem(this);
		}

		private string getShortFilePath()
		{
			var filepath = FilePath;
			var rootpos = -1;
			// A trailing slash is trimmed for the search, but RootPath.Length below still includes
			// it.
			var rt = RootPath.EndsWith("/") ? RootPath.Substring(0, RootPath.Length - 1) : RootPath;
			if (rt.IsNotEmpty())
			{
				rootpos = filepath.IndexOf(rt, 0);
				if (rootpos != -1)
				{
					// Example: RootPath "/DCIM/Camera/" and FilePath "/DCIM/Camera/a.jpg" give rt
					// "/DCIM/Camera" at position 0, then "DCIM_Camera" + "/" + the path after 13
					// characters, which makes "DCIM_Camera/a.jpg".
					filepath = ((rt.StartsWith("/")) ? rt.Substring(1) : rt).Replace("/", "_") + "/" + filepath.Substring((rootpos + RootPath.Length));
				}
				else
				{
					// When the root is not in the path, the code falls back to flattening the
					// whole directory part.
					rootpos = filepath.LastIndexOf("/");
					if (rootpos != -1)
					{
						filepath = replacePath(filepath);
					}
				}
			}
			else
			{
				rootpos = filepath.LastIndexOf("/");
				if (rootpos != -1)
				{
					filepath = replacePath(filepath);
				}
			}
			return filepath;
		}

		private static string removeParentSegments(string path)
		{
			var segments = path.Split('/');
			var kept = new System.Collections.Generic.List<string>(segments.Length);
			foreach (var segment in segments)
			{
				// Example: "x/../y.jpg" becomes "x/y.jpg". Empty segments are kept, so double
				// slashes survive.
				if (segment != "..")
				{
					kept.Add(segment);
				}
			}
			// Leading slashes are trimmed because Path.Combine returns a rooted second argument
			// unchanged and would drop backupPath.
			return string.Join("/", kept).TrimStart('/');
		}

		private string replacePath(string path)
		{
			var indx = -1;
			if (path.StartsWith("/"))
			{
				path = path.Substring(1);
			}
			indx = path.LastIndexOf("/");
			if (indx != -1)
			{
				// Example: "/DCIM/Camera/a.jpg" loses its leading slash, finds the last '/' at 11,
				// and becomes "DCIM_Camera" + "/a.jpg".
				path = path.Substring(0, indx).Replace("/", "_") + path.Substring(indx);
			}
			return path;
		}

		/// <summary>
		/// to string
		/// </summary>
		/// <returns></returns>
		public new string ToString()
		{
			// Declared with new rather than override, so it runs only when called through an
			// AirCloudItem reference.
			return string.Format("filepath: {0}, size: {1}, modified_time: {2}, MD5: {3}", FilePath, Size, ModifiedTime, MD5);
		}
	}
}
