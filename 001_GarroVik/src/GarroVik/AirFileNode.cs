/*
 * Models one entry of a device's file tree as an NSObject: name, type, size, timestamps, access
 * attribute, cached icon and thumbnail, plus links to its Parent, Children and an AirFileAdapter.
 * Paths are never stored. FullName and FullLevelPath are rebuilt on each read by walking Parent
 * links up to the root, so moving a node under another parent changes its paths. AddChild wires a
 * child to this node, handing down Indent + 1, DataSource and Adapter, and refuses a second child
 * with the same FullName. Directory contents come from the adapter's GetFiles, called by Refresh
 * and TotalSize, while the Find, Search and Backtrack methods walk only what has been loaded so
 * far.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;
using SeldeVia;
using AppKit;

namespace GarroVik
{
    public class AirFileNode : Foundation.NSObject
    {
        #region private
        private string _title = "";
        private string _uri = "";
        private string _child_uri = "";
        private string _ThumbnailID = "";
        private string _Id = "";
        private string _name = string.Empty;


        public string DisplayText = "";
        public string DisplayTip = "";

        private DateTime _date = DateTime.Now;
        private DateTime _createDate = DateTime.Now;
        private bool? _isPhoto;


        private AppKit.NSImage _displayIcon;
        /// <summary>
        /// -1 marks an orientation that is not yet known; both orientation getters report it as 0.
        /// </summary>
        private int _orientation = -1;
        private int _OriginalOrientation = -1;
        private AndroidFileTypes _type = AndroidFileTypes.Other;

        private List<AirFileNode> _children;

        public bool AllowExpandItem { get; set; } = true;

        private long _size;
        private long _lastModified;
        private long _CreateTimestamp;

        /// <summary>
        /// Set only by the constructors. A root's path is its own name rather than a combination
        /// with a parent path.
        /// </summary>
        private bool _isRoot = false;
        private bool _IsExpand = false;
        /// <summary>
        /// Three states are read in this class. null makes findAll skip the directory. false makes
        /// getTotalSize skip GetFiles and makes searchNode skip its callback. true allows all
        /// three.
        /// </summary>
        private bool? _isLoad = null;
        /// <summary>
        /// When non-empty, this explicit parent path overrides the Parent chain in FatherPath and
        /// so in FullName, letting a detached node report a full path; FullLevelPath ignores it.
        /// </summary>
        private String _faterPath = "";

        #endregion private

        public bool IsGroup { get; set; }

        /// <summary>
        /// 是否图片
        /// </summary>
        public bool? IsPhoto { get => _isPhoto; set => _isPhoto = value; }
        public bool IsImageType
        {
            get
            {
                var re = false;
                if (IsFile)
                {
                    string _extension = Path.GetExtension(Name);
                    if (_extension.IsNotEmpty())
                    {
                        // Only file nodes can be images; the extension, with its dot, is looked up
                        // case-insensitively in the dotted list, and names without an extension
                        // give false.
                        re = ".jpg.png.jpeg.bmp.gif.".IndexOf(_extension, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                }
                return re;
            }
        }

        /// <summary>
        /// 图片浏览器 tbImageBrowserItem
        /// </summary>
        public tbImageBrowserItem ImageBrowserItem { get; set; }

        /// <summary>
        /// 当前状态
        /// </summary>
        public int LastStatus { get; set; }

        public string Title
        {
            get
            {
                // An empty title falls back to the node name.
                if (_title.IsEmpty())
                {
                    return _name;
                }
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public bool HasEX_SDCard
        {
            get
            {
                // True when the external SD card path appears anywhere in this node's FullName, so
                // every node below that path qualifies, not only its top folder.
                return Adapter != null && Adapter.Ex_SDCard_Path.IsNotEmpty() && FullName.Contains(Adapter.Ex_SDCard_Path);
            }
        }

        public bool IsEX_SDCard
        {
            get
            {
                // Compares the root's FullName, not this node's, so every node in a tree whose
                // root is the card gives the same answer.
                return Adapter != null && Adapter.Ex_SDCard_Path.IsNotEmpty() && Root.FullName.Compare(Adapter.Ex_SDCard_Path);
            }
        }

        public string Uri
        {
            get
            {
                // A missing URI is filled lazily with the adapter's external card URI when the
                // tree's root is that card, and is then kept in _uri. Otherwise an empty value
                // stays empty and is checked again on the next read.
                if (_uri.IsEmpty() && Adapter != null)
                {
                    if (IsEX_SDCard)
                    {
                        _uri = Adapter.Ex_SDCard_Uri;
                    }
                }
                return _uri;
            }
            set
            {
                _uri = value;
            }
        }
        public string ChildUri
        {
            get
            {
                return _child_uri;
            }
            set
            {
                _child_uri = value;
            }
        }

        public FileOutlineViewDataSource DataSource { get; set; }


        /// <summary>
        /// 图片预览快
        /// </summary>
        AppKit.NSImage _ThumbnailImage
        {
            get;set;
        }

        public AppKit.NSImage ThumbnailImage
        {
            get
            {
                // On a miss the LAN (700x700) cache file is tried first. The WAN (150x150) file is
                // used only if that failed and the device is currently in Wan status. A loaded
                // image is kept in the backing property, so later reads skip the disk; with
                // neither file the old value is returned unchanged.
                if (!_ThumbnailImage.IsValid())
                {
                    //判断临时缓存文件夹
                    string cacheFile1 = Path.Combine(Folder.PhotoThumbnailCacheFolder, GetThumbnailTempFile(AirDeviceStatus.Lan));
                    string cacheFile2 = Path.Combine(Folder.PhotoThumbnailCacheFolder, GetThumbnailTempFile(AirDeviceStatus.Wan));
                    if (File.Exists(cacheFile1))
                    {
                        _ThumbnailImage = cacheFile1.ToImage(true);
                    }
                    if (File.Exists(cacheFile2) && !_ThumbnailImage.IsValid()) 
                    {
                        if (Adapter?.Device.Status == AirDeviceStatus.Wan)
                            _ThumbnailImage = cacheFile2.ToImage(true);
                    }
                }
                return _ThumbnailImage;
            }
            set
            {
                _ThumbnailImage = value;
            }
        }


        public bool? IsLoadThumbnailImage { get; set; }

        public string ThumbnailID
        {
            get
            {
                return _ThumbnailID;
            }
            set
            {
                _ThumbnailID = value;
            }
        }

        public string ID
        {
            get
            {
                return _Id;
            }
            set
            {
                _Id = value;
            }
        }

        public int ProgressValue { get; set; }

        public GarroVikFileAttributeEnum Attribute { get; set; }

        public bool CanWrite
        {
            get
            {
                // Only WriteOnly and All allow writing, while IsReadOnly covers None and ReadOnly,
                // so an Attribute other than these four makes both properties false.
                return Attribute == GarroVikFileAttributeEnum.WriteOnly || Attribute == GarroVikFileAttributeEnum.All;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return Attribute == GarroVikFileAttributeEnum.None || Attribute == GarroVikFileAttributeEnum.ReadOnly;
            }
        }

        public bool IsVirsual { get; set; }

        public AirFileNode Root
        {
            get
            {
                // Walks Parent links recursively; a node with no parent is its own root.
                if (Parent == null) return this;
                return Parent.Root;
            }

        }

        public string Name
        {
            get { return _name; }
            set { _name = value; } 
        }

        /// <summary>
        /// 后缀名
        /// </summary>
        public string FileExtension
        {
            get
            {
                // Only File nodes report an extension, including its leading dot, e.g. ".jpg";
                // directories and links give an empty string.
                if (FileType == AndroidFileTypes.File && _name.IsNotEmpty())
                    return System.IO.Path.GetExtension(_name);
                return "";
            }
        }


        /// <summary>
        /// 是否为系统根目录
        /// </summary>
        public bool IsSystemRootNode
        {
            get
            {
                // Decided by name alone, so any node named "/" qualifies wherever it sits.
                return Name.Compare("/");
            }
        }

        public string SimpleName
        {
            get
            {
                string str = _name;
                // Names of 30 characters or more become the first 10, an ellipsis and the last 6,
                // so a 35-character name shrinks to 19 characters.
                if (str.Length >= 30) // 名称长度超过30
                {
                    str = str.Substring(0, 10) + "..." + str.Substring(str.Length - 6);
                }
                return str;
            }
        }

        public int DisplayCount { get; set; }

        /// <summary>
        /// 临时文件名
        /// </summary>
        public string TempFileName
        {
            get
            {
                // Uses only the last path segment of Name. When that is 50 characters or more, it
                // is shortened to its first 20 characters, a hash of the whole segment and its
                // last 10 characters, joined by hyphens.
                var tmpFileName = System.IO.Path.GetFileName(Name);
                if (tmpFileName.Length >= 50) // 名称长度超过50
                {
                    tmpFileName = $"{tmpFileName.Substring(0, 20)}-{tmpFileName.GetHash()}-{tmpFileName.Substring(tmpFileName.Length - 10)}";
                }
                // The timestamp is right-padded with zeros to 13 digits, so 1234567890 becomes
                // 1234567890000, while longer values are left as they are. The device ID prefix is
                // added only when both Adapter and Device are set.
                string tmpModifiedDate = ModifiedTimestamp.ToString().PadRight(13, '0');
                if (Adapter != null && Adapter.Device != null)
                {
                    tmpFileName =
                        $"{Adapter.Device.DeviceID}-{tmpModifiedDate}-{tmpFileName}";
                }
                return tmpFileName;
            }
        }

        /// <summary>
        /// 删除缓存图片
        /// </summary>
        public void DeleteCache()
        {
            // Builds the names with the same helpers that ThumbnailImage uses to read the cache,
            // so both thumbnail sizes and the preview copy are removed; any change to those name
            // builders must stay matched here.
            string thumnWan = System.IO.Path.Combine(Folder.PhotoThumbnailCacheFolder, GetThumbnailTempFile(AirDeviceStatus.Lan));
            string thumnLan = System.IO.Path.Combine(Folder.PhotoThumbnailCacheFolder, GetThumbnailTempFile(AirDeviceStatus.Wan));
            string prevCache = System.IO.Path.Combine(Folder.PhotoPrevViewCacheFolder, TempFileName);
            thumnWan.DeleteFile();
            thumnLan.DeleteFile();
            prevCache.DeleteFile();
        }


        /// <summary>
        /// 缓存的缩略图名称
        /// </summary>
        /// <param name="deviceStatus"></param>
        /// <returns></returns>
        public string GetThumbnailTempFile(AirDeviceStatus deviceStatus)
        {
            string re = "";
            string tmpName = this.Name;
            // Unlike TempFileName, this shortens the whole Name rather than
            // Path.GetFileName(Name); the 50-character rule and the 13-digit timestamp padding are
            // the same.
            if (tmpName.Length >= 50) // 名称长度超过50
            {
                tmpName = $"{tmpName.Substring(0, 20)}-{tmpName.GetHash()}-{tmpName.Substring(tmpName.Length - 10)}";
            }
            string tmpModifiedDate = this.ModifiedTimestamp.ToString().PadRight(13, '0');
            // Lan selects the 700x700 name and any other status selects the 150x150 one. Without
            // an Adapter the device ID part is empty, giving names such as
            // "-1234567890000-150x150-a.jpg".
            if (deviceStatus == AirDeviceStatus.Lan) //700x700
            {
                re = $"{(Adapter == null ? "" : Adapter.Device.DeviceID)}-{tmpModifiedDate}-{"700x700"}-{tmpName}";
            }
            else //150x150
            {
                re = $"{(Adapter == null ? "" : Adapter.Device.DeviceID)}-{tmpModifiedDate}-{"150x150"}-{tmpName}";
            }
            return re;
        }

        /// <summary>
        /// 图标 用户显示
        /// </summary>
        public AppKit.NSImage DisplayIcon
        {
            get
            {
                // Resolved once and then cached. Files try the system icon for their extension,
                // then the icon for ".rc", then a bundled image. Non-file nodes, links included,
                // get the standard folder image. Setting null makes the next read resolve the icon
                // again.
                if (_displayIcon == null)
                {
                    if (IsFile)
                    {
                        string fileExtend = System.IO.Path.GetExtension(Name).ToLower();
                        if (fileExtend.IsNotEmpty())
                        {
                            _displayIcon = AppKit.NSWorkspace.SharedWorkspace.IconForFileType(fileExtend);
                        }
                        if (_displayIcon == null)
                        {
                            _displayIcon = AppKit.NSWorkspace.SharedWorkspace.IconForFileType(".rc");
                        }
                        if (_displayIcon == null)
                        {
                            _displayIcon = ResourcesHelper.GetImage("file_file_small.png");
                        }
                    }
                    else
                    {
                        _displayIcon = NSImage.ImageNamed(AppKit.NSImageName.Folder);
                    }

                }
                return _displayIcon;
            }
            set
            {
                _displayIcon = value;
            }
        }


        /// <summary>
        /// 子结点
        /// </summary>
        public List<AirFileNode> Children
        {
            get
            {
                // Created on first read so callers can enumerate and lock Children on a node built
                // without a list. AddChild and the search methods lock on this list instance, so
                // replacing it through the setter changes the lock object.
                if (_children == null)
                {
                    _children = new List<AirFileNode>();
                }
                return _children;
            }
            set
            {
                _children = value;
            }
        }

        /// <summary>
        /// 大小
        /// </summary>
        public long Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        /// <summary>
        /// 文件夹及所有子目录文件的总大小
        /// </summary>
        public long TotalSize
        {
            get
            {
                return getTotalSize(this);
            }
        }

        /// <summary>
        /// 文件夹及所有子目录文件的总大小
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        long getTotalSize(AirFileNode node)
        {
            long size = 0;
            // A directory's own Size is not counted. Unless IsLoad is false, the directory's
            // listing is fetched again through the adapter of the node TotalSize was read on, so
            // one read can call GetFiles once per directory in the subtree.
            if (node.IsDirectory)
            {
                if (node.IsLoad != false)
                {
                    this.Adapter.GetFiles(node);
                }
            }
            else
            {
                size = node.Size;
            }
            // Files are summed directly and directories by recursion. For example, a folder
            // holding a 100-byte file and a subfolder with a 50-byte file totals 150.
            foreach (AirFileNode child in node.Children)
            {
                if (child.IsDirectory)
                {
                    size += getTotalSize(child);
                }
                else
                {
                    size += child.Size;
                }
            }
            return size;
        }

        public DateTime ModifiedDate
        {
            get
            {
                return _date;
            }
            set
            {
                _date = value;
            }
        }


        public long ModifiedTimestamp
        {
            get
            {
                return _lastModified;
            }
            set
            {
                _lastModified = value;
            }
        }

        public DateTime CreatedDate
        {
            get
            {
                return _createDate;
            }
            set
            {
                _createDate = value;
            }
        }

        public long CreateTimestamp
        {
            get
            {
                return _CreateTimestamp;
            }
            set
            {
                _CreateTimestamp = value;
            }
        }

        /// <summary>
        /// -1: 未知, 0或1: 横向图片 3或4: 竖向的图片
        /// 1*
        /// |    | ∠  3
        /// |   /|
        /// |  /
        /// | /
        /// |/_ _ _ _ _*2
        /// 2
        /// </summary>
        public int Orientation
        {
            get
            {
                // The -1 "unknown" value reads as 0, so this getter cannot tell unknown apart from
                // 0.
                return _orientation == -1 ? 0 : _orientation;
            }
            set
            {
                if (_orientation != value)
                {
                    _orientation = value;
                }
            }

        }
        public int OriginalOrientation
        {
            get
            {
                return _OriginalOrientation == -1 ? 0 : _OriginalOrientation;
            }
            set
            {
                _OriginalOrientation = value;
            }

        }

        /// <summary>
        /// Sets the current and the original orientation together, so the two read equal
        /// afterwards.
        /// </summary>
        public void UpdateOrientation(int orientation)
        {
            this.Orientation = orientation;
            this.OriginalOrientation = orientation;
        }

        public bool IsUpdateOrientation { get; set; }


        public AirFileAdapter Adapter { get; set; }

        public AndroidFileTypes FileType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public bool IsRoot
        {
            get
            {
                return _isRoot;
            }
        }

        public bool IsExpand
        {
            get
            {
                return _IsExpand;
            }
            set
            {
                _IsExpand = value;
            }
        }

        public bool? IsLoad
        {
            get
            {
                return _isLoad;
            }
            set
            {
                _isLoad = value;
            }
        }

        public bool IsLink
        {
            get
            {
                return _type == AndroidFileTypes.Link;
            }
        }

        public int Indent { get; set; }

        public bool IsDirectory
        {
            get
            {
                // Link counts as a directory as well as a link, so links are expanded, searched
                // and sized like folders. Only File makes IsFile true, so other types are neither
                // file nor directory.
                return _type == AndroidFileTypes.Directory || _type == AndroidFileTypes.DirectoryLink || _type == AndroidFileTypes.Link;
            }
        }

        public bool IsFile
        {
            get
            {
                return _type == AndroidFileTypes.File;
            }
        }

        public string FatherPath
        {
            get
            {
                // An explicit father path wins over the Parent chain and gets a trailing slash
                // added. With neither, the parent path is empty and FullName reduces to Name.
                if (_faterPath.IsNotEmpty())
                {
                    if (!_faterPath.EndsWith("/"))
                        return _faterPath + "/";
                    else
                        return _faterPath;
                }
                else if (Parent != null) return Parent.FullName;
                return "";
            }
            set
            {
                _faterPath = value;
            }
        }

        public string FullName
        {
            get
            {
                // A root uses its own name. A virtual root contributes an empty path; any other
                // root gets a trailing slash, so "/" stays "/" and "sdcard" becomes "sdcard/".
                if (_isRoot)
                {
                    if (IsVirsual)
                    {
                        return "";
                    }
                    else
                    {
                        if (!_name.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                        {
                            return string.Format("{0}/", _name);
                        }
                        else
                        {
                            return _name;
                        }
                    }
                }
                String path = "";
                // A child combines the parent path with Name, and directories get a trailing
                // slash, which Backtrack relies on. Example: under root "/", directory "DCIM"
                // gives "/DCIM/" and file "a.jpg" inside it gives "/DCIM/a.jpg".
                path = System.IO.Path.Combine(FatherPath, Name);
                if (IsDirectory && !path.EndsWith("/")) path += "/";
                if (path.StartsWith("//", StringComparison.OrdinalIgnoreCase)) path = path.Substring(1);
                return path;
            }
        }


        /// <summary>
        /// 获取实际路径
        /// </summary>
        public string LevelPath
        {
            get
            {
                if (Parent != null) return Parent.FullLevelPath;
                return "";
            }
        }

        /// <summary>
        /// 获取实际路径
        /// </summary>
        public string FullLevelPath
        {
            get
            {
                // Mirrors FullName but follows Parent only, ignoring any explicit father path, and
                // adds no trailing slashes. A root "Phone" with child directory "DCIM" gives
                // "Phone/DCIM".
                if (_isRoot) return _name;
                String path = System.IO.Path.Combine(LevelPath, Name);
                if (path.StartsWith("//", StringComparison.OrdinalIgnoreCase)) path = path.Substring(1);
                return path;
            }
        }



        public AirFileNode Parent { get; set; }

        public AirFileNode Tag { get; set; }


        /// <summary>
        /// Builds a detached node whose FullName rests on the given father path instead of a
        /// Parent; Clone uses this.
        /// </summary>
        internal AirFileNode(string name, AndroidFileTypes type, bool isroot, string fatherPath) : this(name, type, isroot)
        {
            _faterPath = fatherPath;
        }

        /// <summary>
        /// Both named constructors create the child list eagerly; the five-argument form also sets
        /// the attribute and load flag, which AddSubChild uses to mark placeholder folders as All
        /// and not loaded.
        /// </summary>
        internal AirFileNode(string name, AndroidFileTypes type, bool isroot)
            : this()
        {
            _name = name;
            _type = type;
            _isRoot = isroot;
            _children = new List<AirFileNode>();
        }

        internal AirFileNode(String name, AndroidFileTypes type, bool isroot, GarroVikFileAttributeEnum attribute, bool? isload)
            : this()
        {
            _name = name;
            _type = type;
            _isRoot = isroot;
            this.Attribute = attribute;
            this.IsLoad = isload;
            _children = new List<AirFileNode>();
        }

        /// <summary>
        /// Nodes start as None, which makes IsReadOnly true and CanWrite false until Attribute is
        /// set.
        /// </summary>
        internal AirFileNode()
        {
            this.Attribute = GarroVikFileAttributeEnum.None;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so it sets None itself and leaves the
        /// child list to be created lazily.
        /// </summary>
        internal AirFileNode(AirFileAdapter adapter)
        {
            this.Attribute = GarroVikFileAttributeEnum.None;
            this.Adapter = adapter;
        }

        public void Sort(AirFileNodeSortEnum sortField, SortMode_Enum sortBy)
        {
            // The enum value's name is handed to MultiComparer as the field to order by, then each
            // directory child is sorted the same way, so one call orders the whole loaded subtree.
            // No lock is taken here.
            Children.Sort(new MultiComparer<AirFileNode>(sortField.ToString(), sortBy));
            Children.ForEach(obj =>
            {
                if (obj.IsDirectory)
                {
                    obj.Sort(sortField, sortBy);//继续处理子文件
                }
            });
        }

        /// <summary>
        /// 更新子目录
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="UseThread"></param>
        public void Refresh(AirFileAdapter adapter = null, bool UseThread = false)
        {
            // Falls back to the node's own adapter and does nothing when neither is set. With
            // UseThread the fetch runs as a "getFiles" job under ThreadManager, and the method
            // returns before Children is updated.
            if (adapter == null)
            {
                adapter = Adapter;
            }
            if (adapter != null)
            {
                if (UseThread)
                {
                    ThreadManager.Shares.Start("getFiles", () =>
                    {
                        adapter.GetFiles(this);
                    });
                }
                else
                {
                    adapter.GetFiles(this);
                }
            }
        }


        /// <summary>
        /// 返回到当前路径的目录
        /// </summary>
        /// <param name="currPath"></param>
        /// <returns></returns>
        public AirFileNode Backtrack(string currPath)
        {
            AirFileNode tmp = this;
            AirFileNode re = null;
            // The path is normalized the way FullName is built: one slash of a leading "//" is
            // dropped and a trailing slash is ensured, so only directory and root nodes can match.
            // Example: starting at "/DCIM/Camera/", the path "/DCIM" becomes "/DCIM/" and returns
            // the parent.
            if (currPath.StartsWith("//", StringComparison.OrdinalIgnoreCase))
                currPath = currPath.Substring(1);
            if (!currPath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                currPath += "/";
            // Only this node and its ancestors are checked, never siblings or children, using an
            // ordinal case-insensitive comparison; a path off that chain returns null.
            while (tmp != null)
            {
                if (string.Compare(currPath, tmp.FullName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    re = tmp;
                    break;
                }
                tmp = tmp.Parent;
            }
            return re;
        }

        /// <summary>
        /// 克隆当前对象,只复制指定的内容(FileType,IsRoot,Child_Uri,Uri,Adapter,Date,DisplayIcon,Size,Tag)
        /// </summary>
        /// <returns></returns>
        public AirFileNode Clone(string fatherPath = "")
        {
            // The copy takes name, type and root flag through the constructor and the father path
            // as given, but no Parent and no children.
            AirFileNode re = new AirFileNode(Name, FileType, IsRoot, fatherPath);
            try
            {
                Type mt = re.GetType();
                // Each name is looked up by reflection. A name with no matching public property is
                // passed over, and only readable, writable properties are copied. Values are
                // assigned as they are, so reference values such as images and Adapter are shared
                // with the source. Reading ThumbnailImage or DisplayIcon may first load them.
                var properties = new string[]{"Child_Uri","Uri","Adapter","Date","Size","Tag",
                        "ThumbnailImage","DisplayIcon","Attribute","ThumbnailID"};
                foreach (var item in properties)
                {
                    PropertyInfo mPropertys = mt.GetProperty(item);
                    if (mPropertys != null)
                    {
                        if (mPropertys.CanWrite && mPropertys.CanRead)
                        {
                            var value = mPropertys.GetValue(this);
                            mPropertys.SetValue(re, value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A reflection failure is logged, and the partly filled copy is still returned.
                Log.Warning(ex.ToString(), "AirFileNode.Clone");
            }
            return re;
        }

        /// <summary>
        /// 添加一组子文件
        /// </summary>
        /// <param name="childs"></param>
        public void AddChilds(IEnumerable<AirFileNode> childs)
        {
            try
            {
                // An exception while enumerating the sequence stops the loop, but children added
                // before it stay. AddChild logs its own failures, so one bad child does not stop
                // the rest.
                foreach (AirFileNode child in childs)
                {
                    AddChild(child);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirFileNode.AddChilds");
            }
        }

        /// <summary>
        /// 判断该子目录是否存在
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public bool Exists(AirFileNode child)
        {
            // Duplicates are judged by FullName through CompareTo, not by reference. The _children
            // field must already exist here; AddChild ensures this by locking through Children
            // first.
            return _children.Exists(a => a != null && a.CompareTo(child));
        }

        /// <summary>
        /// 移除子目录
        /// </summary>
        /// <param name="child"></param>
        public void Remove(AirFileNode child)
        {
            // Every child with the same FullName is removed, not only the first.
            if (!Exists(child)) return;
            lock (this.Children)
            {
                Children.RemoveAll(a => a != null && a.CompareTo(child));
            }
        }
        /// <summary>
        /// 移除子目录
        /// </summary>
        /// <param name="name"></param>
        public void Remove(string name)
        {
            lock (this.Children)
            {
                // Matches direct children by Name only, whatever their type; deeper nodes are
                // untouched.
                Children.RemoveAll(a => a != null && a.Name.Compare(name));
            }
        }

        /// <summary>
        /// 重写打印
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Reading Uri here can fill _uri as a side effect.
            return $"AirFileNode: Attribute={this.Attribute},FullName={this.FullName},Uri={this.Uri},Child_Uri={this.ChildUri}";
        }

        /// <summary>
        /// 清空数据
        /// </summary>
        public void Clear()
        {
            // Only the direct child list is emptied; the removed nodes keep their Parent link.
            if (this._children != null)
            {
                lock (_children)
                {
                    this._children.Clear();
                }
            }
        }


        /// <summary>
        /// 添加子结点 支持子目录
        /// </summary>
        /// <param name="child"></param>
        public void AddSubChild(AirFileNode child)
        {
            // The relative path is found by stripping this node's FullName prefix, or failing that
            // by deleting its occurrences, then split on '/' with empty pieces dropped. Example:
            // this node "/sdcard/" and child "/sdcard/DCIM/Camera/" give DCIM and Camera.
            var childNames = (child.FullName.StartsWith(FullName, StringComparison.Ordinal) ? child.FullName.Substring(FullName.Length) : child.FullName.Replace(FullName, "")).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // A child whose path equals this node's adds nothing.
            if (childNames.Length == 0) return;
            AirFileNode parent = this;
            foreach (var subchild in childNames)
            {
                // Each missing segment, the last one included, becomes a Directory placeholder
                // marked All and not loaded, and the walk moves into it; the passed node itself is
                // never inserted. In the example, DCIM/ and DCIM/Camera/ are created.
                if (!parent.Children.Any(a => a != null && a.Name.Compare(subchild)))
                {
                    parent.AddChild(new AirFileNode(subchild, AndroidFileTypes.Directory, false, GarroVikFileAttributeEnum.All, false));
                }
                parent = parent.Children.Find(a => a != null && a.Name.Compare(subchild));
                if (parent == null)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 添加子结点
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(int index, AirFileNode child, bool updateNode = false)
        {
            // With an index other than -1 and a non-empty list, the child is inserted at that
            // position; -1 or an empty list appends. An index past the end throws inside the try
            // and is only logged, leaving the child with its Parent set but not listed.
            if (child == null)
            {
                Log.Warning("AirFileNode.AddChild child is null");
                return;
            }
            lock (this.Children)
            {
                try
                {
                    // Parent is assigned before Exists because the child's FullName, which Exists
                    // compares, is derived from its parent path.
                    child.Parent = this;
                    child.Indent = Indent + 1;
                    // DataSource and Adapter are inherited only when the child has none, so a
                    // child that brings its own adapter keeps it.
                    if (child.DataSource == null)
                    {
                        child.DataSource = DataSource;
                    }
                    if (child.Adapter == null)
                    {
                        child.Adapter = Adapter;
                    }
                    // An existing child with the same FullName is not replaced. With updateNode,
                    // only its Size is refreshed from the new node, found through FindNode from
                    // this node.
                    if (Exists(child))
                    {//如果已经存在目录
                        if (updateNode)
                        {
                            //更新数据
                            AirFileNode tmp = this.FindNode(child.FullName, true);
                            if (tmp != null)
                            {
                                tmp.Size = child.Size;
                            }
                        }
                    }
                    else if (_children.Count > 0 && index != -1)
                    {
                        this._children.Insert(index, child);
                    }
                    else
                    {
                        _children.Add(child);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirFileNode.AddChild");
                }
            }
        }


        /// <summary>
        /// Behaves like the indexed overload but always appends, with the same rules for Parent,
        /// inherited fields and duplicates.
        /// </summary>
        public void AddChild(AirFileNode child, bool updateNode = false)
        {
            if (child == null)
            {
                Log.Warning("AirFileNode.AddChild child is null");
                return;
            }
            lock (this.Children)
            {
                try
                {
                    child.Parent = this;
                    child.Indent = Indent + 1;
                    if (child.DataSource == null)
                    {
                        child.DataSource = DataSource;
                    }
                    if (child.Adapter == null)
                    {
                        child.Adapter = Adapter;
                    }
                    if (Exists(child))
                    {//如果已经存在目录
                        if (updateNode)
                        {
                            //更新数据
                            AirFileNode tmp = this.FindNode(child.FullName, true);
                            if (tmp != null)
                            {
                                tmp.Size = child.Size;
                            }
                        }
                    }
                    else
                    {
                        _children.Add(child);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirFileNode.AddChild");
                }
            }
        }


        /// <summary>
        /// 搜索文件结点，失败时返回空
        /// 如果是文件夹，触发搜索未加载文件夹事件
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="includeSubPath"></param>
        /// <param name="searchCallback">搜索未加载文件夹$中文字符转换时回传</param>
        /// <returns></returns>
        public AirFileNode SearchNode(string fullName, bool includeSubPath = true, Action<AirFileNode> searchCallback = null)
        {
            if (fullName.StartsWith("//", StringComparison.OrdinalIgnoreCase)) fullName = fullName.Substring(1);
            fullName = fullName.ToSDCardString();
            // This node matches first if either of its path forms equals the target; otherwise
            // loaded children are searched.
            if (FullName.ToSDCardString().Compare(fullName) || FullLevelPath.ToSDCardString().Compare(fullName)) return this;
            return searchNode(this, fullName, includeSubPath, searchCallback);
        }

        AirFileNode searchNode(AirFileNode parent, string fullName, bool includeSubPath = true, Action<AirFileNode> searchCallback = null)
        {
            AirFileNode re = null;
            // Each level holds the lock on its own Children while recursing, so locks are taken
            // parent first, then child.
            lock (parent.Children)
            {
                foreach (var child in parent.Children)
                {
                    var _fullname = child.FullName.ToSDCardString();
                    var _fullname2 = child.FullLevelPath.ToSDCardString();
                    // A child is entered only when ContainsEx accepts the target against either
                    // path form. Each such directory not marked unloaded is passed to the callback
                    // before descending.
                    if (LocalizationExtensions.ContainsEx(fullName, _fullname, false) || LocalizationExtensions.ContainsEx(fullName, _fullname2, false))
                    {
                        if (_fullname.Compare(fullName) || _fullname2.Compare(fullName))
                        {
                            return child;
                        }
                        else
                        {
                            if (child.IsDirectory && child.IsLoad != false)
                            {
                                //回调中文名
                                if (searchCallback != null)
                                {
                                    searchCallback(child);
                                }
                            }
                            if (includeSubPath && child.Children != null && child.Children.Count > 0)
                            {
                                // The nested call passes only the target, so deeper levels use the
                                // default includeSubPath of true and no callback; searchCallback
                                // fires only for direct children of the start node.
                                re = searchNode(child, fullName);
                            }
                            if (re != null)
                            {
                                return re;
                            }
                        }
                    }
                }
            }
            return re;
        }

        /// <summary>
        /// 查找文件结点
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public AirFileNode FindNode(string fullName, bool includeSubPath = true)
        {
            if (fullName.StartsWith("//", StringComparison.OrdinalIgnoreCase)) fullName = fullName.Substring(1);
            fullName = fullName.ToSDCardString();
            if (FullName.ToSDCardString().Compare(fullName) || FullLevelPath.ToSDCardString().Compare(fullName)) return this;
            return findNode(this, fullName, includeSubPath);
        }
        AirFileNode findNode(AirFileNode parent, string fullName, bool includeSubPath = true)
        {
            AirFileNode re = null;
            lock (parent.Children)
            {
                foreach (var child in parent.Children)
                {
                    var _fullname = child.FullName.ToSDCardString();
                    var _fullname2 = child.FullLevelPath.ToSDCardString();
                    // Unlike searchNode, this uses ordinal string.Contains and never calls back.
                    // For "/DCIM/a.jpg", the child "/DCIM/" is contained but not equal, so its
                    // children are searched and "/DCIM/a.jpg" is returned.
                    if (fullName.Contains(_fullname) || fullName.Contains(_fullname2))
                    {
                        if (_fullname.Compare(fullName) || _fullname2.Compare(fullName))
                        {
                            return child;
                        }
                        else
                        {
                            if (includeSubPath && child.Children != null && child.Children.Count > 0)
                            {
                                // The first match in depth-first order is returned, or null when
                                // no loaded node matches.
                                re = findNode(child, fullName, true);
                            }
                            if (re != null)
                            {
                                return re;
                            }
                        }
                    }
                }
            }
            return re;
        }

        /// <summary>
        /// 查找所有名称的结果
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public List<AirFileNode> FindAll(string fullName)
        {
            List<AirFileNode> re = new List<AirFileNode>();
            fullName = fullName.ToSDCardString();
            // Collects every matching node at any loaded depth, so matches under different parents
            // all appear. This node is never included, its own IsLoad is not checked, and no lock
            // is taken.
            foreach (var child in Children)
            {
                if (child.FullName.ToSDCardString().Compare(fullName))
                {
                    re.Add(child);
                }
                if (child.IsDirectory)
                {
                    findAll(child, fullName, re);
                }
            }
            return re;
        }

        void findAll(AirFileNode parent, string fullName, List<AirFileNode> items)
        {
            // A directory whose load state was never set is not searched, though the caller has
            // already matched the directory itself.
            if (!parent.IsLoad.HasValue)
            {
                return;
            }
            foreach (var child in parent.Children)
            {
                if (child.FullName.ToSDCardString().Compare(fullName))
                {
                    items.Add(child);
                }
                if (child.IsDirectory)
                {
                    findAll(child, fullName, items);
                }
            }
        }

        /// <summary>
        /// 查找文件名称
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public AirFileNode FindName(string name, bool includeSubPath = true)
        {
            if (name.StartsWith("//", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(1);
            // Matches by Name only, so the first node with that name in depth-first order is
            // returned wherever it sits.
            if (Name.Compare(name))
                return this;
            return findName(this, name, includeSubPath);
        }

        AirFileNode findName(AirFileNode parent, string name, bool includeSubPath = true)
        {
            AirFileNode re = null;
            lock (parent.Children)
            {
                foreach (var child in parent.Children)
                {
                    if (child.Name.Compare(name))
                    {
                        return child;
                    }
                    else
                    {
                        if (includeSubPath && child.Children != null && child.Children.Count > 0)
                        {
                            re = findName(child, name, true);
                        }
                        if (re != null)
                        {
                            return re;
                        }
                    }

                }
            }
            return re;
        }

        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="objb"></param>
        /// <returns></returns>
        public bool CompareTo(AirFileNode objb)
        {
            if (objb == null) return false;
            // Two nodes are equal when their FullName values match; null never matches.
            return FullName.Compare(objb.FullName);
        }

        /// <summary>
        /// 比较是否相差
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool CompareTo(string value)
        {
            // Ordinal case-insensitive, so "/DCIM/" and "/dcim/" match but "/DCIM" without the
            // trailing slash does not.
            return string.Compare(this.FullName, value, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
