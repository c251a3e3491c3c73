/*
 * Holds one entry of a device backup listing and derives three values on first read: Mode from
 * whether a file exists at PathOnPC, PathOnPC from BackupFolder and key, and flag from Mode.
 * Reading Mode can also set flag. Because this is a struct, these stored results stay only in the
 * copy that was read.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public struct MBFileRecord
    {
        public string key;
        public string Domain;
        public string Path;
        public string LinkTarget;
        public string DataHash;
        public string alwaysNull;
        public string data;
        public int alwaysZero;
        public uint inode;
        public uint UserId;
        public uint GroupId;
        public DateTime aTime;
        public DateTime bTime;
        public DateTime cTime;
        public long FileLength;
        public byte PropertyCount;
        public NameValueCollection Properties;
        public string PathOnPhone;
        public byte[] FileInfoPlist;
        public string BackupFolder;
        public bool HasLoadFromPlist;

        private ushort mode;

        public ushort Mode
        {
            get
            {
                // Zero means unset, so the first read picks 16877, or 33188 with flag 3 when a
                // file exists at PathOnPC. Later reads return the stored value.
                if (mode == 0)
                {
                    mode = 16877;
                    if (File.Exists(PathOnPC))
                    {
                        mode = 33188;
                        flag = 3;
                    }
                }
                return mode;
            }
            set { mode = value; }
        }

        private string pathOnPC;

        public string PathOnPC
        {
            get
            {
                // Built once, only after FileInfoPlist is set. key then needs at least two
                // characters or Substring throws. An assigned path is kept.
                if (string.IsNullOrEmpty(pathOnPC) && FileInfoPlist != null)
                    pathOnPC = System.IO.Path.Combine(BackupFolder,
                        string.Format("iLsu9AZl2tkf7NQCvbBQMMz52", key.Substring(0, 2), key, System.IO.Path.DirectorySeparatorChar.ToString()));
                return pathOnPC;
            }
            set { pathOnPC = value; }
        }

        private byte flagValue;

        public byte flag
        {
            get
            {
                // Reading Mode may already have set flag to 3, so this fills it only when still
                // zero.
                if (Mode == 33188 && flagValue == 0 && FileInfoPlist != null)
                    flagValue = 3;
                return flagValue;
            }
            set { flagValue = value; }
        }

        public void LoadInfoFromPlist()
        {
            try
            {
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(),
                    "IDE7XR9V6tsE6QuwqfXbCx85");
            }
        }
    }
}
