/*
 * Keeps the resume state of one download in a property list at the item's local path plus .plist,
 * next to the partial data at the local path plus .tmp. Each property reads or writes one key in
 * that plist, and ReceiveSize also caches its value after the first read. Clear deletes both side
 * files, and Reset also writes a fresh offset of 0 together with the item's size and modified
 * time.
 */
using System.IO;
using Foundation;

namespace GarroVik
{
	public class AirCloudDownItem
	{
		private AirCloudItem _clouditem;
		/// <summary>
		/// -1 means the value has not yet been loaded from the plist.
		/// </summary>
		private long _receiveSize = -1;

		public AirCloudDownItem(AirCloudItem clouditem)
		{
			this._clouditem = clouditem;

		}

		public string TempFile
		{
			get
			{
				return string.Format("{0}.tmp", this._clouditem.LocalFilePath);
			}
		}

		public long ReceiveSize
		{
			get
			{
				if (_receiveSize == -1)
				{
					this._receiveSize = getValue("ReceiveSize");
					if (this._receiveSize > 0)
					{
						// A saved offset counts only if the temp file still exists; for example, a
						// plist saying 5,000,000 with no .tmp file reads as 0.
						if (!File.Exists(TempFile))
						{
							this._receiveSize = 0;
						}
					}
				}
				// Any negative value reads as 0.
				if (this._receiveSize < 0)
					this._receiveSize = 0;
				return this._receiveSize;
			}
			set
			{
				this._receiveSize = value;
				// Each assignment rewrites the plist file.
				setValue("ReceiveSize", value);
			}
		}

		public long ModifiedTime
		{
			get
			{
				long ts = getValue("ModifiedTime");
				// A missing or unparsable key reads as 0, so 0 falls back to the item's own value.
				if (ts == 0)
				{
					ts = this._clouditem.ModifiedTime;
				}
				return ts;
			}
			set
			{
				setValue("ModifiedTime", value);
			}
		}

		public long FileSize
		{
			get
			{
				long fs = getValue("FileSize");
				if (fs == 0)
				{
					fs = this._clouditem.Size;
				}
				return fs;
			}
			set
			{
				this.setValue("FileSize", value);
			}
		}

		public void Reset()
		{
			this.Clear();
			ReceiveSize = 0;
			FileSize = this._clouditem.Size;
			ModifiedTime = this._clouditem.ModifiedTime;
		}

		public void Clear()
		{
			// Only the files are deleted; a ReceiveSize already cached in this object keeps its
			// value.
			var plistFile = string.Format("{0}.plist", this._clouditem.LocalFilePath);
			var tmpFile = string.Format("{0}.tmp", this._clouditem.LocalFilePath);
			LocalizationExtensions.DeleteFile(plistFile);
			LocalizationExtensions.DeleteFile(tmpFile);
		}

		private long getValue(string key)
		{
			var plistFile = string.Format("{0}.plist", _clouditem.LocalFilePath);
			if (File.Exists(plistFile))
			{
				var plistDic = NSDictionary.FromFile(plistFile);
				var keyStr = new NSString(key);
				if (plistDic.ContainsKey(keyStr))
				{
					var val = plistDic.ValueForKey(keyStr);
					if (val != null)
					{
						long outVal = 0;
						// Values are stored as strings and parsed back into long; text that cannot
						// be parsed gives 0.
						if (long.TryParse(val.ToString(), out outVal))
						{
							return outVal;
						}
					}
				}
			}
			return 0;
		}

		private void setValue(string key, long value)
		{
			var plistFile = string.Format("{0}.plist", this._clouditem.LocalFilePath);

			// The existing plist is loaded so that other keys survive; an empty dictionary is used
			// when the file cannot be read.
			var plistDic = NSMutableDictionary.FromFile(plistFile) ?? new NSMutableDictionary();

			plistDic.SetValueForKey(new NSString(value.ToString()), new NSString(key));
			plistDic.WriteToFile(plistFile, true);

		}

	}
}
