using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using quameVik.CoreFoundation;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// The phone's file tree for one device (AirFileManager keeps one per device): listings,
    /// photos, file operations and the transfer queue of the file manager. Every call goes to the
    /// phone's file API (AirPhoneInterface.URL_File_*) through AirSocket.GetDataFromPhone; file
    /// bodies go over the device's LAN address. Results are reported through Callback.
    ///
    /// A listing reply is {"result":1,"files":[entry...]}, an entry is
    /// {"name","type"(AndroidFileTypes),"size","modified"(ms),"created"(ms),"attr"(GarroVikFileAttributeEnum),
    /// "uri","child_uri"}; photo entries add "path","bucket_id","bucket_name","orientation".
    /// </summary>
    public class AirFileAdapter : NSObject
    {
        public const string RootPath = "/";

        /// <summary>
        /// The catalog key of the internal card until the phone reports its real path.
        /// </summary>
        public const string SDcardPath = "/sdcard/";

        /// <summary>
        /// The photo list of the phone's media store; not among AirPhoneInterface's paths.
        /// </summary>
        const string URL_Media_Image_List = "/sdctl/media/image/list/?bucket_id={0}";

        readonly AirFileClipboard _clipboard = new AirFileClipboard();
        readonly List<AirFileTransItem> _downloadQueue = new List<AirFileTransItem>();
        readonly List<AirFileTransItem> _uploadQueue = new List<AirFileTransItem>();
        bool _isDownloading;
        bool _isUploading;
        bool _abortSearch;

        public AirDevice Device { get; set; }

        public AirFileClipboard Clipboard { get { return _clipboard; } }

        public List<AirFileNode> Photos { get; private set; } = new List<AirFileNode>();

        public List<AirFileNode> PhototsLibrary { get; private set; } = new List<AirFileNode>();

        public AirFileNode CurrentExpandItem { get; set; }

        public NSSortDescriptor SortDescriptor { get; set; }

        public bool IsSearching { get; private set; }

        public AirFileOperateEnum OperateStatus { get; set; }

        public bool Support_SDCard { get; set; }

        public string SDCard_Path { get; set; } = "";

        public string Ex_SDCard_Path { get; set; } = "";

        public string Ex_SDCard_Uri { get; set; } = "";

        public long SD_TotalSize { get; set; }

        public long SD_AvailSize { get; set; }

        public long EX_SD_TotalSize { get; set; }

        public long EX_SD_AvailSize { get; set; }

        public bool HasDisplay4x4Ex_SDCardGuid { get; set; }

        public bool HasDisplay5xEx_SDCardAuthorize { get; set; }

        public EventHandler BackClick;

        public event AirFileDownloadHandler Callback;

        public AirFileAdapter(AirDevice dev)
        {
            Device = dev;
        }

        public void OnCallback(AirFileOperateArgs e)
        {
            Callback?.Invoke(e);
        }

        void onCallback(AirFileOperateEnum operate, AirFileNode target, AirCloudStateEnum state, AirFileNode catalog = null)
        {
            OnCallback(new AirFileOperateArgs(operate, this, target, state) { OperateCatalog = catalog });
        }

        /// <summary>
        /// The device menu of the file manager picked another device: its tree is shown from now on.
        /// </summary>
        public void SelectDeviceClick(AirDevice dev)
        {
            if (dev == null || dev.Equals(Device))
                return;
            Device = dev;
            Photos.Clear();
            PhototsLibrary.Clear();
            Clipboard.Clear();
            CurrentExpandItem = null;
            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.RefreshMenu, this, null, AirCloudStateEnum.None));
        }

        public bool Is_Ex_SDCard(string path)
        {
            if (Ex_SDCard_Path.IsEmpty() || path.IsEmpty())
                return false;
            return path.TrimEnd('/').StartsWith(Ex_SDCard_Path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only a writable file can be opened in the editor.
        /// </summary>
        public bool IsAllowEdit(AirFileNode node)
        {
            return node != null && node.IsFile && node.CanWrite;
        }

        bool useV21(string path)
        {
            return Is_Ex_SDCard(path) && AirHelper.IsEqualOrGreaterAndroid5x(Device);
        }

        static string encode(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        ExecuteResult getData(string url, string fromModule, NameValueCollection postData = null)
        {
            return AirSocket.Shares.GetDataFromPhone(Device, url, postData: postData, fromModule: fromModule);
        }

        #region 列表

        /// <summary>
        /// The overview of the phone's storage (support_sdcard, sd, ex_sd, ex_sd_uri, size).
        /// </summary>
        public ExecuteResult GetDeviceSummaries()
        {
            return getData(AirPhoneInterface.URL_File_Overview, nameof(GetDeviceSummaries));
        }

        /// <summary>
        /// Builds the nodes of a listing reply. Code is 1 when the phone answered with result 1.
        /// </summary>
        public static AirGetFilesResult ParseFiles(string json, string fatherPath)
        {
            var result = new AirGetFilesResult();
            var dict = JsonParser.ParseString(json);
            if (dict == null)
            {
                result.Message = json;
                return result;
            }
            result.Code = dict.GetInt("result");
            result.Message = dict.GetString("msg", false);
            var files = dict.GetArray("files");
            if (files == null)
                return result;
            foreach (var entry in files.OfType<JsonObject>())
            {
                var path = entry.GetString("path", false);
                var father = path.IsNotEmpty() ? path.Substring(0, path.TrimEnd('/').LastIndexOf('/') + 1) : fatherPath;
                var node = new AirFileNode(entry.GetString("name", false), (AndroidFileTypes)entry.GetInt("type"), false, father)
                {
                    Size = entry.GetLong("size"),
                    ModifiedTimestamp = entry.GetLong("modified"),
                    CreateTimestamp = entry.GetLong("created"),
                    Attribute = (GarroVikFileAttributeEnum)entry.GetInt("attr"),
                    Uri = entry.GetString("uri", false),
                    ChildUri = entry.GetString("child_uri", false),
                    ThumbnailID = entry.GetString("bucket_id", false),
                };
                node.ModifiedDate = DateTimeHelper.ToLocaltimeFromMilliseconds(node.ModifiedTimestamp);
                node.CreatedDate = DateTimeHelper.ToLocaltimeFromMilliseconds(node.CreateTimestamp);
                node.UpdateOrientation(entry.GetInt("orientation"));
                // A photo's bucket, until GetPhotos puts its library node here.
                node.Tag = entry.GetString("bucket_name", false).IsNotEmpty() ? new AirFileNode(entry.GetString("bucket_name", false), AndroidFileTypes.Directory, false) : null;
                if (node.IsDirectory)
                    node.IsLoad = null;
                result.Value.Add(node);
            }
            return result;
        }

        public AirGetFilesResult GetFiles(string path, string uri, string childUri)
        {
            var url = useV21(path) ? string.Format(AirPhoneInterface.URL_File_V21_Query, encode(path), encode(uri), encode(childUri))
                                   : string.Format(AirPhoneInterface.URL_File_Query, encode(path));
            var data = getData(url, nameof(GetFiles));
            if (data.Code != ResultCode.Success)
                return new AirGetFilesResult { Code = data.Code, Message = data.Message };
            var result = ParseFiles(data.ToString(), path.EndsWith("/") ? path : path + "/");
            foreach (var node in result.Value)
                node.Adapter = this;
            return result;
        }

        /// <summary>
        /// Lists a folder into its node. IsLoad is false once the children are in.
        /// </summary>
        public ExecuteResult GetFiles(AirFileNode node)
        {
            var result = GetFiles(node.FullName, node.Uri, node.ChildUri);
            if (result.Code != 1)
            {
                node.IsLoad = null;
                return new ExecuteResult(result.Code, result.Message);
            }
            node.Clear();
            node.AddChilds(result.Value);
            if (SortDescriptor != null)
            {
                // The list's columns sort by name, size or modified time.
                var key = SortDescriptor.Key.ToLower();
                var field = key.Contains("size") ? AirFileNodeSortEnum.Size : (key.Contains("time") || key.Contains("date") ? AirFileNodeSortEnum.ModifiedDate : AirFileNodeSortEnum.Name);
                node.Sort(field, SortDescriptor.Ascending ? SortMode_Enum.Asc : SortMode_Enum.Desc);
            }
            node.IsLoad = false;
            return new ExecuteResult(1, "") { Value = result.Value };
        }

        /// <summary>
        /// One file's entry, looked up in the listing of its folder; null when it is gone.
        /// </summary>
        public AirFileNode GetFileContent(string path)
        {
            var name = Path.GetFileName(path.TrimEnd('/'));
            var father = path.Substring(0, path.TrimEnd('/').Length - name.Length);
            var result = GetFiles(father, "", "");
            return result.Code == 1 ? result.Value.Find(a => a.Name.Compare(name)) : null;
        }

        /// <summary>
        /// One entry on the external card, asked through the card's granted uri.
        /// </summary>
        public AirFileNode GetEx_SDCardFileContent(string path)
        {
            var father = path.Substring(0, path.TrimEnd('/').LastIndexOf('/') + 1);
            var data = getData(string.Format(AirPhoneInterface.URL_Query_File, encode(path), encode(father)) + "&uri=" + encode(Ex_SDCard_Uri), nameof(GetEx_SDCardFileContent));
            if (data.Code != ResultCode.Success)
                return null;
            var result = ParseFiles(data.ToString(), father);
            return result.Code == 1 ? result.Value.FirstOrDefault() : null;
        }

        /// <summary>
        /// Lists the folder again (on a worker) and reports Start, then End or Fail.
        /// </summary>
        public void Refresh(AirFileNode node, AirFileNode catalog, bool isRootNode = false, AirFileOperateEnum callFrom = AirFileOperateEnum.Refresh)
        {
            ThreadManager.Shares.Start("AirFileAdapter.Refresh", () =>
            {
                var e = new AirFileOperateArgs(AirFileOperateEnum.Refresh, this, node, AirCloudStateEnum.Start) { OperateCatalog = catalog, IsRefreshRoot = isRootNode, CallFrom = callFrom };
                OnCallback(e);
                var result = GetFiles(node);
                OnCallback(e.Clone().Set(result.Code == ResultCode.Success ? AirCloudStateEnum.End : AirCloudStateEnum.Fail, result.Message));
            });
        }

        #endregion

        #region 照片

        /// <summary>
        /// Every photo of the phone, and one folder node a bucket in PhototsLibrary.
        /// </summary>
        public void GetPhotos(out int code)
        {
            var result = GetPhotosByBucket_ID("");
            code = result.Code;
            if (result.Code != 1)
                return;
            lock (Photos)
            {
                Photos.Clear();
                Photos.AddRange(result.Value);
            }
            PhototsLibrary.Clear();
            foreach (var bucket in result.Value.GroupBy(a => a.ThumbnailID))
            {
                var library = new AirFileNode((bucket.First().Tag ?? bucket.First()).Name, AndroidFileTypes.Directory, false)
                {
                    ThumbnailID = bucket.Key,
                    DisplayCount = bucket.Count(),
                    IsLoad = false,
                    Adapter = this
                };
                // Each photo knows the library folder it is listed under.
                foreach (var photo in bucket)
                    photo.Tag = library;
                PhototsLibrary.Add(library);
            }
        }

        public AirGetFilesResult GetPhotosByBucket_ID(string bucket_id)
        {
            var data = getData(string.Format(URL_Media_Image_List, encode(bucket_id)), nameof(GetPhotosByBucket_ID));
            if (data.Code != ResultCode.Success)
                return new AirGetFilesResult { Code = data.Code, Message = data.Message };
            var result = ParseFiles(data.ToString(), "");
            foreach (var node in result.Value)
                node.Adapter = this;
            return result;
        }

        public SetPhotoOrientationResult SetPhotoOrientation(string fullName, int orientation, string tokenUri)
        {
            var result = new SetPhotoOrientationResult();
            var data = getData(AirPhoneInterface.URL_File_Media_Image_Set_Orientation_V2, nameof(SetPhotoOrientation),
                               new NameValueCollection { { "path", fullName }, { "orientation", orientation.ToString() }, { "uri", tokenUri } });
            var dict = data.Code == ResultCode.Success ? JsonParser.ParseString(data.ToString()) : null;
            if (dict != null)
            {
                // The phone answers result 1; the screen takes Code 0 as success.
                result.Code = dict.GetInt("result") == 1 ? 0 : -1;
                result.LastModified = dict.GetLong("modified");
                result.Size = dict.GetLong("size");
            }
            return result;
        }

        #endregion

        #region 文件操作

        /// <summary>
        /// Deletes one entry; 1 when the phone did.
        /// </summary>
        public int DeleteFile(string path, string name, string uri, string childUri)
        {
            var data = getData((useV21(path) ? AirPhoneInterface.URL_File_V21_Delete : AirPhoneInterface.URL_File_Delete) +
                               $"cur_path={encode(path)}&files={encode(name)}&uris={encode(uri)}&child_uris={encode(childUri)}", nameof(DeleteFile));
            var dict = data.Code == ResultCode.Success ? JsonParser.ParseString(data.ToString()) : null;
            return dict == null ? -1 : dict.GetInt("result");
        }

        /// <summary>
        /// Deletes the nodes on a worker, takes them out of the tree and the photo lists, and hands
        /// the deleted ones to callback.
        /// </summary>
        public void DeleteFile(List<AirFileNode> nodes, AirFileNode catalog, bool forPhoto, Action<NSObject, List<AirFileNode>, bool, AirFileNode> callback)
        {
            ThreadManager.Shares.Start("AirFileAdapter.DeleteFile", () =>
            {
                onCallback(AirFileOperateEnum.DeleteFile, null, AirCloudStateEnum.Start, catalog);
                var deleted = new List<AirFileNode>();
                foreach (var node in nodes)
                {
                    var father = node.FatherPath;
                    if (DeleteFile(father, node.Name, node.Uri, node.ChildUri) == 1)
                    {
                        deleted.Add(node);
                        node.Parent?.Remove(node);
                        lock (Photos)
                            Photos.RemoveAll(a => a.FullName.Compare(node.FullName));
                        Clipboard.Remove(node);
                    }
                }
                callback?.Invoke(this, deleted, forPhoto, catalog);
                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.DeleteFile, this, null, deleted.Count == nodes.Count ? AirCloudStateEnum.End : AirCloudStateEnum.Fail)
                {
                    OperateCatalog = catalog,
                    SourceFiles = deleted,
                    RefreshNodes = deleted.Select(a => a.FatherPath).Distinct().ToList()
                });
            });
        }

        public void Rename(AirFileNode node, AirFileNode catalog, string oldName, string newName)
        {
            ThreadManager.Shares.Start("AirFileAdapter.Rename", () =>
            {
                var father = node.FatherPath;
                var url = string.Format(useV21(father) ? AirPhoneInterface.URL_File_V21_Rename : AirPhoneInterface.URL_File_Rename,
                                        encode(father), encode(oldName), encode(newName), node.IsDirectory ? 1 : 0, encode(node.Uri), encode(node.ChildUri));
                var data = getData(url, nameof(Rename));
                var dict = data.Code == ResultCode.Success ? JsonParser.ParseString(data.ToString()) : null;
                var ok = dict != null && dict.GetInt("result") == 1;
                if (ok)
                    node.Name = newName;
                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Rename, this, node, ok ? AirCloudStateEnum.End : AirCloudStateEnum.Fail)
                {
                    OperateCatalog = catalog,
                    SourceFile = father + oldName,
                    DestFile = node.FullName,
                    Message = dict?.GetString("msg", false) ?? data.Message
                });
            });
        }

        /// <summary>
        /// Makes a new folder in parent, named like the menu item, with a number when taken.
        /// </summary>
        public void CreateDirectory(AirFileNode parent, AirFileNode catalog)
        {
            ThreadManager.Shares.Start("AirFileAdapter.CreateDirectory", () =>
            {
                var name = "File_NewFolder_MenuItem_Title".LocalString();
                for (var i = 2; parent.Children.Any(a => a.Name.Compare(name)); i++)
                    name = $"{"File_NewFolder_MenuItem_Title".LocalString()} {i}";
                var url = useV21(parent.FullName) ? string.Format(AirPhoneInterface.URL_File_V21_CreateDir, encode(parent.FullName), encode(name), encode(parent.Uri), encode(parent.ChildUri))
                                                  : string.Format(AirPhoneInterface.URL_File_CreateDir, encode(parent.FullName), encode(name));
                var data = getData(url, nameof(CreateDirectory));
                var dict = data.Code == ResultCode.Success ? JsonParser.ParseString(data.ToString()) : null;
                AirFileNode node = null;
                if (dict != null && dict.GetInt("result") == 1)
                {
                    node = new AirFileNode(name, AndroidFileTypes.Directory, false, GarroVikFileAttributeEnum.All, false) { Adapter = this, Parent = parent };
                }
                onCallback(AirFileOperateEnum.CreateDirectory, node, node != null ? AirCloudStateEnum.End : AirCloudStateEnum.Fail, catalog);
            });
        }

        /// <summary>
        /// Pastes the clipboard into dest: a move when it was cut, else a copy.
        /// </summary>
        public void MoveTo(AirFileNode dest, AirFileNode catalog)
        {
            var items = Clipboard.Items.ToList();
            var isCut = Clipboard.IsCut;
            if (items.Count == 0)
                return;
            ThreadManager.Shares.Start("AirFileAdapter.MoveTo", () =>
            {
                onCallback(AirFileOperateEnum.MoveTo, dest, AirCloudStateEnum.Start, catalog);
                var ok = true;
                foreach (var group in items.GroupBy(a => a.FatherPath))
                {
                    var files = string.Join("|", group.Where(a => a.IsFile).Select(a => a.Name));
                    var dirs = string.Join("|", group.Where(a => a.IsDirectory).Select(a => a.Name));
                    var url = string.Format(useV21(group.Key) || useV21(dest.FullName) ? AirPhoneInterface.URL_File_V21_Moveto : AirPhoneInterface.URL_File_Moveto,
                                            encode(group.Key), encode(dest.FullName), encode(files), encode(dirs),
                                            encode(string.Join("|", group.Select(a => a.Uri))), encode(string.Join("|", group.Select(a => a.ChildUri))),
                                            encode(dest.Uri), encode(dest.ChildUri), isCut ? 1 : 0);
                    var data = getData(url, nameof(MoveTo));
                    var dict = data.Code == ResultCode.Success ? JsonParser.ParseString(data.ToString()) : null;
                    ok &= dict != null && dict.GetInt("result") == 1;
                }
                if (ok && isCut)
                {
                    Clipboard.Clear();
                }
                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.MoveTo, this, dest, ok ? AirCloudStateEnum.End : AirCloudStateEnum.Fail)
                {
                    OperateCatalog = catalog,
                    IsCut = isCut,
                    SourceFiles = items,
                    HashCode = Clipboard.GetHash(),
                    RefreshNodes = items.Select(a => a.FatherPath).Concat(new[] { dest.FullName }).Distinct().ToList()
                });
            });
        }

        /// <summary>
        /// Sends a diff_match_patch patch of a text file; the reply's result and msg say whether
        /// the phone applied it.
        /// </summary>
        public ExecuteResult ApplyFilePatch(AirFileNode node, string patchText)
        {
            return getData(AirPhoneInterface.URL_EDIT_BY_PATCH, nameof(ApplyFilePatch),
                           new NameValueCollection { { "path", node.FullName }, { "patch", patchText }, { "uri", node.Uri }, { "child_uri", node.ChildUri } });
        }

        #endregion

        #region 搜索

        /// <summary>
        /// Looks for names holding value under source (and its subfolders when includeSub), putting
        /// each hit into result. Reports Begin, Running for each folder, then End.
        /// </summary>
        public void SearchFile(AirFileNode source, AirFileNode result, string value, bool includeSub)
        {
            _abortSearch = false;
            IsSearching = true;
            OperateStatus = AirFileOperateEnum.Search;
            ThreadManager.Shares.Start("AirFileAdapter.SearchFile", () =>
            {
                onCallback(AirFileOperateEnum.Search, result, AirCloudStateEnum.Begin);
                var folders = new Queue<AirFileNode>();
                folders.Enqueue(source);
                while (folders.Count > 0 && !_abortSearch)
                {
                    var folder = folders.Dequeue();
                    OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Search, this, folder, AirCloudStateEnum.Running));
                    if (folder.IsLoad != false)
                        GetFiles(folder);
                    foreach (var child in folder.Children.ToList())
                    {
                        if (child.Name.ContainsEx(value, false))
                            result.AddChild(child.Clone(child.FatherPath));
                        if (includeSub && child.IsDirectory)
                            folders.Enqueue(child);
                    }
                }
                IsSearching = false;
                onCallback(AirFileOperateEnum.Search, result, AirCloudStateEnum.End);
            });
        }

        public void AbortSearch()
        {
            _abortSearch = true;
            IsSearching = false;
        }

        #endregion

        #region 传输

        /// <summary>
        /// The phone's LAN address for a file body; null when the device is not on the LAN.
        /// </summary>
        string getFileUrl(string url)
        {
            if (Device == null || Device.Status != AirDeviceStatus.Lan)
                return null;
            return $"http://{Device.NetOption.IPAddress}:{Device.NetOption.Port}{url}&__token={Device.Token7bb}";
        }

        string getExportUrl(AirFileNode node)
        {
            var father = node.FatherPath;
            return getFileUrl((useV21(father) ? AirPhoneInterface.URL_File_V21_Export : AirPhoneInterface.URL_File_Export) +
                              $"cur_path={encode(father)}&files={encode(node.Name)}&uri={encode(node.Uri)}&child_uri={encode(node.ChildUri)}");
        }

        /// <summary>
        /// Fetches url into file; false when the phone cannot be reached or sends nothing.
        /// </summary>
        static bool downloadTo(string url, string file)
        {
            if (url == null)
                return false;
            NSUrlResponse response;
            NSError error;
            var data = NSUrlConnection.SendSynchronousRequest(new NSUrlRequest(NSUrl.FromString(url)), out response, out error);
            if (error != null || data == null)
            {
                Log.Information("AirFileAdapter.download {0} error {1}", url, error);
                return false;
            }
            SeldeVia.Folder.CreateFolder(Path.GetDirectoryName(file));
            return data.Save(file, true);
        }

        public void DownloadThumbnail(AirFileNode node, string file, OperateFileHandler callback)
        {
            var size = Device.Status == AirDeviceStatus.Lan ? 700 : 150;
            var ok = downloadTo(getFileUrl(AirPhoneInterface.URL_File_Thumbnail + $"path={encode(node.FullName)}&width={size}&height={size}"), file);
            callback?.Invoke(this, new AirFileOperateArgs(AirFileOperateEnum.DownloadThumbnail, this, node, ok ? AirCloudStateEnum.Completed : AirCloudStateEnum.NetWorkError, file));
        }

        /// <summary>
        /// Fetches the whole photo for the viewer; returns once the file is written.
        /// </summary>
        public void DownloadPhoto(tbImageBrowserItem item, string file)
        {
            downloadTo(getExportUrl(item.PhotoItem), file);
        }

        /// <summary>
        /// Downloads one file now (for the editor). item is the running transfer, so it can be
        /// cancelled; callback gets Completed or Fail.
        /// </summary>
        public void DownloadFile(AirFileNode node, string file, OperateFileHandler callback, out AirFileTransItem item)
        {
            var transItem = new AirFileTransItem(FileTransTypeEnum.Download, node, file) { Callback = callback, FileSize = node.Size };
            item = transItem;
            ThreadManager.Shares.Start("AirFileAdapter.DownloadFile", () => runTransItem(transItem));
        }

        /// <summary>
        /// Queues the nodes (a folder gets a child a file inside it) for download into folder.
        /// </summary>
        public void DownloadFiles(List<AirFileNode> nodes, string folder)
        {
            // A folder is listed down to its files first, so this runs on a worker.
            ThreadManager.Shares.Start("AirFileAdapter.DownloadFiles", () =>
            {
                var items = new List<AirFileTransItem>();
                foreach (var node in nodes)
                {
                    var item = new AirFileTransItem(FileTransTypeEnum.Download, node, Path.Combine(folder, node.Name)) { FileSize = node.Size };
                    if (node.IsDirectory)
                        addFolderChildren(item, node, item.LocalPath);
                    items.Add(item);
                }
                OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Download, this, null, AirCloudStateEnum.AddNew) { Tag = items });
                items.ForEach(AddTransItem);
                StartDownload();
            });
        }

        void addFolderChildren(AirFileTransItem item, AirFileNode folder, string localFolder)
        {
            if (folder.IsLoad != false)
                GetFiles(folder);
            foreach (var child in folder.Children.ToList())
            {
                var localPath = Path.Combine(localFolder, child.Name);
                if (child.IsDirectory)
                    addFolderChildren(item, child, localPath);
                else
                    item.AddChild(new AirFileTransItem(FileTransTypeEnum.Download, child, localPath) { FileSize = child.Size });
            }
        }

        /// <summary>
        /// Queues the Mac's files and folders for upload into dest.
        /// </summary>
        public void UploadFiles(List<string> files, AirFileNode dest, bool showNotify)
        {
            var items = new List<AirFileTransItem>();
            foreach (var file in files)
            {
                var node = new AirFileNode(Path.GetFileName(file.TrimEnd('/')), Directory.Exists(file) ? AndroidFileTypes.Directory : AndroidFileTypes.File, false, dest.FullName) { Adapter = this, Parent = dest };
                var item = new AirFileTransItem(FileTransTypeEnum.Upload, node, file) { CanShowNotify = !showNotify };
                if (Directory.Exists(file))
                {
                    foreach (var sub in Directory.GetFiles(file, "*", SearchOption.AllDirectories))
                    {
                        var relative = Path.GetDirectoryName(sub.Substring(file.TrimEnd('/').Length).TrimStart('/'));
                        var subNode = new AirFileNode(Path.GetFileName(sub), AndroidFileTypes.File, false, Path.Combine(node.FullName, relative ?? "")) { Adapter = this };
                        item.AddChild(new AirFileTransItem(FileTransTypeEnum.Upload, subNode, sub) { FileSize = new FileInfo(sub).Length });
                    }
                }
                else
                {
                    item.FileSize = new FileInfo(file).Length;
                }
                items.Add(item);
            }
            OnCallback(new AirFileOperateArgs(AirFileOperateEnum.Upload, this, dest, AirCloudStateEnum.AddNew) { Tag = items });
            items.ForEach(AddTransItem);
            StartUpload();
        }

        /// <summary>
        /// Uploads one file into parent now; callback gets Completed or Fail.
        /// </summary>
        public void UploadFile(string file, AirFileNode parent, OperateFileHandler callback)
        {
            var node = new AirFileNode(Path.GetFileName(file), AndroidFileTypes.File, false, parent.FullName) { Adapter = this, Parent = parent };
            var item = new AirFileTransItem(FileTransTypeEnum.Upload, node, file) { Callback = callback, FileSize = new FileInfo(file).Length };
            ThreadManager.Shares.Start("AirFileAdapter.UploadFile", () => runTransItem(item));
        }

        /// <summary>
        /// Queues a task (or each file of a folder task); StartDownload/StartUpload run the queue.
        /// </summary>
        public void AddTransItem(AirFileTransItem item)
        {
            if (item.Children.Count > 0)
            {
                item.Children.Where(a => !a.IsCompleted).ToList().ForEach(AddTransItem);
                return;
            }
            item.TaskState = AirFileTaskStateEnum.Wait;
            var queue = item.TransType == FileTransTypeEnum.Download ? _downloadQueue : _uploadQueue;
            lock (queue)
            {
                if (!queue.Contains(item))
                    queue.Add(item);
            }
        }

        public void StartDownload()
        {
            startQueue(_downloadQueue, () => _isDownloading, value => _isDownloading = value);
        }

        public void StartUpload()
        {
            startQueue(_uploadQueue, () => _isUploading, value => _isUploading = value);
        }

        /// <summary>
        /// One worker a direction takes the queue's tasks in order until it is empty; a task
        /// stopped or deleted while waiting is skipped.
        /// </summary>
        void startQueue(List<AirFileTransItem> queue, Func<bool> isRunning, Action<bool> setRunning)
        {
            lock (queue)
            {
                if (isRunning())
                    return;
                setRunning(true);
            }
            ThreadManager.Shares.Start("AirFileAdapter.Transfer", () =>
            {
                while (true)
                {
                    AirFileTransItem item;
                    lock (queue)
                    {
                        item = queue.FirstOrDefault();
                        if (item == null)
                        {
                            setRunning(false);
                            break;
                        }
                        queue.RemoveAt(0);
                    }
                    if (item.TaskState == AirFileTaskStateEnum.Wait && (item.Parent == null || item.Parent.TaskState != AirFileTaskStateEnum.Deleted))
                        runTransItem(item);
                }
                var operate = queue == _downloadQueue ? AirFileOperateEnum.Download : AirFileOperateEnum.Upload;
                OnCallback(new AirFileOperateArgs(operate, this, null, AirCloudStateEnum.Finish));
            });
        }

        void reportTrans(AirFileTransItem item, AirCloudStateEnum state, string message = "")
        {
            var e = new AirFileOperateArgs(item.TransType == FileTransTypeEnum.Download ? AirFileOperateEnum.Download : AirFileOperateEnum.Upload, this, item.Target, state, item.LocalPath)
            {
                TransItem = item,
                Message = message,
                FileSize = item.FileSize,
                ReceivedSize = item.TransferredSize,
                ProgressValue = item.ProgressValue,
                ShowNotify = state == AirCloudStateEnum.Fail || state == AirCloudStateEnum.NetWorkError
            };
            if (item.Callback != null)
                item.Callback(this, e);
            else
                OnCallback(e);
        }

        /// <summary>
        /// Runs one file: a download streams the phone's export into a .tmp beside the destination
        /// and renames it when whole; an upload posts the file as multipart to the folder.
        /// </summary>
        void runTransItem(AirFileTransItem item)
        {
            item.Collection = new CancellationTokenSource();
            item.TaskState = AirFileTaskStateEnum.Running;
            item.TransferredSize = 0;
            reportTrans(item, AirCloudStateEnum.Start);
            var ok = false;
            try
            {
                ok = item.TransType == FileTransTypeEnum.Download ? download(item) : upload(item);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirFileAdapter.runTransItem");
            }
            if (item.Collection.IsCancellationRequested || item.TaskState == AirFileTaskStateEnum.Stop)
            {
                item.TaskState = AirFileTaskStateEnum.Stop;
                reportTrans(item, AirCloudStateEnum.Stop);
                return;
            }
            item.TaskState = ok ? AirFileTaskStateEnum.Completed : AirFileTaskStateEnum.Fail;
            if (!ok && item.TransState == AirCloudStateEnum.None)
                item.TransState = AirCloudStateEnum.NetWorkError;
            reportTrans(item, ok ? AirCloudStateEnum.Completed : AirCloudStateEnum.Fail);
        }

        bool download(AirFileTransItem item)
        {
            var url = getExportUrl(item.Target);
            if (url == null)
            {
                item.TransState = AirCloudStateEnum.DeviceOffLine;
                return false;
            }
            SeldeVia.Folder.CreateFolder(Path.GetDirectoryName(item.LocalPath));
            var temp = item.LocalPath + ".tmp";
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(temp))
            {
                if (response.ContentLength > 0)
                    item.FileSize = response.ContentLength;
                var buffer = new byte[64 * 1024];
                var started = DateTime.Now;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (item.Collection.IsCancellationRequested || item.TaskState != AirFileTaskStateEnum.Running)
                        return false;
                    output.Write(buffer, 0, read);
                    item.TransferredSize += read;
                    item.BytesPerSecond = (long)(item.TransferredSize / Math.Max(0.001, (DateTime.Now - started).TotalSeconds));
                    reportTrans(item, AirCloudStateEnum.Running);
                }
            }
            item.LocalPath.DeleteFile();
            File.Move(temp, item.LocalPath);
            return true;
        }

        bool upload(AirFileTransItem item)
        {
            var parent = item.Target.FatherPath;
            var url = getFileUrl(AirPhoneInterface.URL_File_Upload_Dir + $"d={encode(parent)}&uri={encode(Is_Ex_SDCard(parent) ? Ex_SDCard_Uri : "")}&child_uri=");
            if (url == null)
            {
                item.TransState = AirCloudStateEnum.DeviceOffLine;
                return false;
            }
            var boundary = "----" + Guid.NewGuid().ToString("N");
            var body = WebHelper.Share.GetPostDataFromFile(item.LocalPath, new NameValueCollection { { "path", parent } }, boundary);
            if (body == null)
                return false;
            var request = new NSMutableUrlRequest(NSUrl.FromString(url), NSUrlRequestCachePolicy.UseProtocolCachePolicy, 600);
            request.HttpMethod = "POST";
            request["Content-Type"] = $"multipart/form-data; boundary={boundary}";
            request.Body = body;
            NSUrlResponse response;
            NSError error;
            var data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
            if (error != null || data == null)
                return false;
            item.TransferredSize = item.FileSize;
            var dict = JsonParser.ParseString(data.ToString());
            return dict != null && dict.GetInt("result") == 1;
        }

        #endregion

        public new void Dispose()
        {
            AbortSearch();
            lock (_downloadQueue)
                _downloadQueue.Clear();
            lock (_uploadQueue)
                _uploadQueue.Clear();
            Callback = null;
            base.Dispose();
        }
    }
}
