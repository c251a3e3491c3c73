/*
 * Drives a file manager screen for one connected device, keeping its toolbar, catalog outline and
 * status panels in step with an AirFileAdapter and the shared AirSocket. The device constructor
 * subscribes to clipboard changes, socket callbacks and the event bus. Nib loading then sets up
 * control actions, images, titles and controls. Setting IsActivated to true starts a background
 * summary fetch, and the catalog outline is rebuilt from the device's JSON reply. The tip methods
 * swap which panels are visible and turn the toolbar off; each UI method first re-posts itself to
 * the main thread when called from elsewhere.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("FileManagerController")]
    public partial class FileManagerController : NSViewController,ICWindow
    {
        #region 私有变量

        /// <summary>
        /// The device whose files are shown, matched against socket events by Equals or DeviceID;
        /// OnEvent can replace it with an equal instance.
        /// </summary>
        private AirDevice _device;
        private AirSocket _socket;
        /// <summary>
        /// Supplies summaries, clipboard, SD card paths and sizes, and the photo library; it is
        /// assigned only by the device constructor, so a controller made by the other two
        /// constructors has none.
        /// </summary>
        private AirFileAdapter _fileAdapter;
        private FileBrowserViewDelegate _browserFileDelegate;
        /// <summary>
        /// Its DataSource and RootNode decide how the browse menu is rebuilt and which toolbar
        /// buttons may be enabled.
        /// </summary>
        private FileOutlineViewDelegate _outlineFileDelegate;
        private FileOutlineViewDelegate _outlineCatalogDelegate;
        private FileTransTableViewDelegate _fileTransTableViewDelegate;

        private OperateButtonEnum _enabledButtons = OperateButtonEnum.None;
        private AirFileNode _currCatalogNode = null;
        /// <summary>
        /// Backing field for IsActivated; the summary fetch runs only when this goes from false to
        /// true.
        /// </summary>
        private bool _isActivated = false;
        private bool _isDisposed = false;
        private bool _loadMyFavorites = false;

        //dis:Key:根目录或模式键,value:FileOutlineViewDataSource
        Dictionary<string, FileOutlineViewDataSource> _dictDataSource = new Dictionary<string, FileOutlineViewDataSource>();
        //关闭引导的计时器
        NSTimer _tmrCloseTip = null;
        //警告标题
        string _alertTitle = "";
        #endregion

        #region 构造函数

        // Called when created from unmanaged code
        public FileManagerController(IntPtr handle) : base(handle)
        {
            // This constructor and the coder one only call the empty Initialize, so they neither
            // set the adapter and socket nor subscribe to any event.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public FileManagerController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        //构造函数
        public FileManagerController(AirDevice device, AirFileAdapter fileAdapter) : base("FileManager", NSBundle.MainBundle)
        {
            // The socket is the shared singleton, so its CallBack event is shared with every other
            // subscriber.
            _socket = AirSocket.Shares;
            _device = device;
            _fileAdapter = fileAdapter;
            Initialize();

            // Removing before adding means this instance's handler is attached at most once to the
            // clipboard event.
            _fileAdapter.Clipboard.ItemChanged -= clipboard_ItemChanged;
            _fileAdapter.Clipboard.ItemChanged += clipboard_ItemChanged;

            _socket.CallBack -= airSocket_CallBack;
            _socket.CallBack += airSocket_CallBack;

            // Registers on the shared event bus; OnEvent(BindNewDeviceEventArgs) below is the
            // handler that takes bus arguments.
            EventBus.Shares.Register(this);
        }

        /// <summary>
        /// Socket events can arrive on any thread, so the handler re-posts itself to the main
        /// thread and returns; the switch then runs on the main thread, where the device button can
        /// be touched. Message types other than status and name changes are ignored.
        /// </summary>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                    {
                        airSocket_CallBack(sender, e);
                    });
                return;
            }

            switch (e.Type)
            {
                case AirMsgType.DeviceStatusChange:
                    deviceStatusChangesCallBack(e.Device);
                    break;
                case AirMsgType.DeviceNameChanged:
                    // A rename updates the button only when it concerns the shown device and the
                    // outlet has been connected.
                    if (e.Device != null && e.Device.Equals(_device) && btnSelectedDevice != null)
                    {
                        btnSelectedDevice.Title = e.Device.Name;
                        btnSelectedDevice.ToolTip = e.Device.Name;
                    }
                    break;
                default:
                    break;
            }
        }

        #region RegisterAttribute

        /// <summary>
        /// Like the socket handler, this hops to the main thread before touching state.
        /// </summary>
        public void OnEvent(BindNewDeviceEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                    {
                        OnEvent(e);
                    });
                return;
            }
            // When the bound device equals the shown one, the event's instance replaces the stored
            // one, so later reads of Device see the newer object while equality checks still
            // match.
            if (this.Device.Equals(e.Device))
            {
                Device = e.Device;
            }
        }

        #endregion

        #region 剪切板的事件

        /// <summary>
        /// Does nothing until an outline data source exists; after that it rebuilds the browse menu
        /// from the current search and favorite modes and the root node's read-only and root flags.
        /// The last argument names the caller.
        /// </summary>
        private void clipboard_ItemChanged(object sender, EventArgs e)
        {
            if (_outlineFileDelegate != null && _outlineFileDelegate.DataSource != null)
            {
                //重新初始化【浏览文件】的菜单
                initbrowserFileMenu(_outlineFileDelegate.DataSource.IsSearchMode, _outlineFileDelegate.DataSource.IsFavoriteMode, _outlineFileDelegate.DataSource.RootNode.IsReadOnly, _outlineFileDelegate.DataSource.RootNode.IsRoot, "clipboard_ItemChanged");
            }
        }

        #endregion

        #region 设备状态发生变化

        /// <summary>
        /// The shown device is matched by DeviceID through Compare rather than by Equals, and its
        /// status icon, tooltip and title are refreshed.
        /// </summary>
        private void deviceStatusChangesCallBack(AirDevice e)
        {
            if (_device != null && e != null && e.DeviceID.Compare(_device.DeviceID) && btnSelectedDevice != null)
            {
                // The cast assumes the outlet is a tbTwoIconButton; another type would give null
                // and the next line would throw.
                var btn = btnSelectedDevice as tbTwoIconButton;
                btn.Image = e.StatusSmallIcon;
                btn.ToolTip = e.Name;
                btn.Title = e.Name;
            }
        }

        #endregion

        #region 初始化

        //初始化
        void Initialize()
        {

        }

        #endregion

        #endregion

        #region 公共属性

        //是否已经激活该控制器
        public bool IsActivated
        {
            get { return _isActivated; }
            // Assigning the same value again is ignored, so repeated activation does not refetch.
            // Going from false to true fetches summaries, and setting false only records the
            // state.
            set {
                if (_isActivated != value)
                {
                    _isActivated = value;
                    if (value)
                    {
                        this.getDeviceSummaries();
                    }
                }
            }
        }

        //设备
        public AirDevice Device
        {
            get { return _device; }
            set {
               // Plain assignment: the device button is not refreshed here.
               _device = value;
            }
        }

        /// <summary>
        /// Hides the base View with a typed one; the cast throws if the loaded root view is not a
        /// FileManager.
        /// </summary>
        public new FileManager View
        {
            get {
                return (FileManager)base.View;
            }
        }

        #endregion



        #region 生命周期

        /// <summary>
        /// The four init steps run inside an autorelease pool, and any exception is logged as a
        /// warning instead of escaping nib loading; steps after the one that failed are then
        /// skipped.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            //只保证在实体类中，NSView的轮次顺序是正确的，运行时不确定，所以不能放到主线程中执行
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    initControlActions();  //初始化控件动作
                    initControlImages();   //初始化控件图片
                    initControlTitles();   //初始化控件标题
                    initControls();        //初始化主控件
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FileManagerController.AwakeFromNib");
            }
        }

        #region 初始化控件的图片

        #region 初始化【大下拉菜单按钮】的菜单

        /// <summary>
        /// Builds the dropdown for btnTools. The first entry is an icon-only item with an empty
        /// title, and separators split navigation, folder creation, rename, clipboard operations
        /// and transfer into groups.
        /// </summary>
        private void initbtnToolsMenu()
        {
            this.btnTools.ToolTip = "File_SelectItem_Button_Tip".LocalString();
            NSMenu menu = new NSMenu();

            menu.AddItem(new tbNSMenuItem(NSImage.ImageNamed(NSImageName.SmartBadgeTemplate), ""));
            // Every item goes to fileOperate_MenuItemClick with its own string key; Rename, Cut,
            // Copy and Paste also carry a matching fileOperateTag, and the rest carry None.
            menu.AddItem(new tbNSMenuItem("File_ReturnTop_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.None, "top"));
            menu.AddItem(NSMenuItem.SeparatorItem);
            menu.AddItem(new tbNSMenuItem("File_Display_Upper_Folder_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.None, "upper"));
            menu.AddItem(NSMenuItem.SeparatorItem);
            menu.AddItem(new tbNSMenuItem("File_NewFolder_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.None, "newfolder_tool"));
            menu.AddItem(NSMenuItem.SeparatorItem);
            menu.AddItem(new tbNSMenuItem("File_Rename_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.Rename, "rename"));
            menu.AddItem(NSMenuItem.SeparatorItem);
            menu.AddItem(new tbNSMenuItem("File_Cut_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.Cut, "cut"));
            menu.AddItem(new tbNSMenuItem("File_Copy_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.Copy, "copy"));
            menu.AddItem(new tbNSMenuItem("File_Paste_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.Paste, "paste_tool"));
            menu.AddItem(NSMenuItem.SeparatorItem);
            menu.AddItem(new tbNSMenuItem("File_Upload_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.None, "upload"));
            menu.AddItem(new tbNSMenuItem("File_Download_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, (int)fileOperateTag.None, "download"));

            btnTools.Menu = menu;
        }

        #endregion

        /// <summary>
        /// Looks up the localized title lazily and caches it; if the lookup returns an empty
        /// string, it is retried on the next read.
        /// </summary>
        private string alertTitle
        {
            get
            {
                if (_alertTitle.IsEmpty())
                {
                    _alertTitle = "File_TabPanelItem_Title".LocalString();
                }
                return _alertTitle;
            }
        }

        /// <summary>
        /// Reads _device.StatusSmallIcon, so the device must be set before the nib awakes, as it is
        /// when the device constructor is used.
        /// </summary>
        private void initControlImages()
        {
            this.btnBack.Image = CommonSetting.GoBackIcon;
            this.btnRefreshDevices.Image = CommonSetting.RefreshIcon;

            this.btnSelectedDevice.Image = this._device.StatusSmallIcon;
            // The right-hand image is the dropdown arrow; btnSelectedDevice_Activated opens the
            // device menu only while that image is shown.
            this.btnSelectedDevice.ToObject<tbTwoIconButton>().RightImage = CommonSetting.CombinDownIcon;

            //引导提示框
            this.imgGuidTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing");
            this.btnCancelTip.Image = ResourcesHelper.GetImage("tabitem_close_down.png");

            //授权框
            this.imgAuthorize.Image = ResourcesHelper.GetImage("file_warn_manager.png");
            // The photo view-mode button starts drawn in its On state.
            this.setbtnViewModelPhotoImage((int)NSCellStateValue.On);

            //传输列表
            this.btnStartTrans.Image = "file-start-trans.png".LocalImage();
            this.btnStopTrans.Image = "file-stop-trans.png".LocalImage();
            this.btnDeleteTrans.Image = "file-delete.png".LocalImage();

            //工具条
            this.btnDelete.Image = "file-delete.png".LocalImage();
            this.btnRefresh.Image = CommonSetting.RefreshIcon;
            this.btnSelectAll.Image = "ic_list.png".LocalImage();
            this.btnMyFavorite.Image = "ic_collection_unselected.png".LocalImage();

            //图片查看器
            this.btnTurnPhotoLeft.Image = "file_view_left".LocalImage();
            this.btnTurnPhotoRight.Image = "file_view_right".LocalImage();

            //预览文件
            this.btnEdit.Image = "ic_editor_edit.png".LocalImage();
        }

        #endregion

        #region 初始化没有传输项的提示图片

        /// <summary>
        /// Clears the drawing, then stacks an image with localized text 30 points below it;
        /// resizing is allowed. NeedsDisplay and RebindCursor are set last so the new items are
        /// painted.
        /// </summary>
        private void initimgNoTransItems()
        {
            tbDrawItemsImage image = this.imgNoTransItems.ToObject<tbDrawItemsImage>();
            image.Reset();
            image.AllowResize = true;


            image.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage("not_trans_files.png")
                });
            image.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "File_NotExists_TransItems".LocalString(),
                    TopMargin=30
                });

            image.NeedsDisplay = true;
            image.RebindCursor();
        }

        #endregion       


        #region [切换设备]
        #region 展开切换设备菜单

        //展开切换设备菜单
        private void btnSelectedDevice_Activated(object sender, EventArgs e)
        {
            // The device menu opens only when the dropdown arrow is shown and more than one device
            // is connected.
            if (!this.btnSelectedDevice.ToObject<tbTwoIconButton>().ShowRightImage) return;
            if (AirSocket.Shares.DeviceCount <= 1) return;

            // Choosing a device from the menu passes it to the adapter's SelectDeviceClick, which
            // handles the switch.
            NSMenu menu = WinHelper.GetSelectDevicePopupMenu(AirSocket.Shares, this._device
                                                      , WinHelper.SelectDevicePopupMenuTypeEnum.None
                                                      , this.btnSelectedDevice, new EventHandler((s1, e1) =>
                                                      {
                                                          _fileAdapter.SelectDeviceClick(s1 as AirDevice);
                                                      }));

            // A synthetic ApplicationDefined event carries the popup position: viewBack's origin
            // moved 4 points down, converted to window coordinates by passing null as the target
            // view, so the menu opens just below the back area.
            NSEvent evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined
                                          , viewBack.Superview.ConvertPointToView(new CGPoint(viewBack.Frame.X, viewBack.Frame.Y - 4), null)
                                          , 0, 0, viewBack.Window.WindowNumber, viewBack.Window.GraphicsContext
                                          , (short)NSEventType.ApplicationDefined, (nint)0, (nint)0);
            NSMenu.PopUpContextMenu(menu, evt, viewBack);
        }

        #endregion
        #endregion

        #region 添加子视图

        /// <summary>
        /// A zero width or height keeps the subview's current size, and the parent defaults to
        /// splitRightView. hidden is three-way: -1 leaves visibility alone, 1 hides the view and
        /// any other value shows it. Example: a 200x100 view centered in an 800x600 parent lands at
        /// origin (300, 250).
        /// </summary>
        private void addSubview(NSView subView, float nwidth = 0f, float nheight = 0f
                                , bool center = false, int hidden = -1, NSView parentView = null)
        {
            var width = nwidth == 0 ? (float)subView.Frame.Width : nwidth;
            var height = nheight == 0 ? (float)subView.Frame.Height : nheight;

            parentView = parentView ?? splitRightView;
            parentView.AddSubview(subView);
            // The size is set before the origin is worked out, so centering uses the new size.
            subView.SetFrameSize(new CGSize(width, height));

            float x = 0;
            float y = 0;
            if (center)
            {
                x = ((float)parentView.Frame.Width - (float)subView.Frame.Width) / 2;
                y = ((float)parentView.Frame.Height - (float)subView.Frame.Height) / 2;
            }

            subView.SetFrameOrigin(new CGPoint(x, y));
            if (hidden != -1)
            {
                subView.Hidden = hidden == 1;
            }
        }

        #endregion







        #region 获取设备摘要

        /// <summary>
        /// The guide tip is shown before the fetch starts. The adapter call runs on a worker named
        /// GetDeviceSummaries, and the second delegate hands its result to
        /// after_GetDeviceSummaries.
        /// </summary>
        private void getDeviceSummaries()
        {
            //显示第一次获取数据中的引导
            showInitialGuidTip(true, false);

            // Both lambdas share this captured variable: the worker writes it and the completion
            // reads it. It starts as Empty, so the completion always has a value.
            ExecuteResult result = ExecuteResult.Empty;
            ThreadManager.Shares.Start("GetDeviceSummaries",
                () =>
                {
                    result = _fileAdapter.GetDeviceSummaries();
                },
                () => after_GetDeviceSummaries(result, false));
        }

        #endregion

        #region 获取数据源

        /// <summary>
        /// 获取数据源
        /// </summary>
        /// <param name="rootPath">根目录</param>
        /// <param name="key">字典值的key, 可以为空, 如果非空为MyFavorite, Search</param>
        private FileOutlineViewDataSource getDataSource(string rootPath, bool isVirsual, string key = "")
        {
            // The cache key is key when given, otherwise rootPath. Example:
            // getDataSource("#myfavorite#", true, "#myfavorite#") is keyed "#myfavorite#" and sets
            // IsFavoriteMode true and IsSearchMode false. isVirsual is applied only when the
            // source is first created; later calls with another value leave the cached root
            // unchanged.
            FileOutlineViewDataSource fs = null;

            var _key = key.IsEmpty() ? rootPath : key;
            // Lookup and insert happen under one lock, so callers asking for the same key get the
            // same instance.
            lock (_dictDataSource)
            {
                if (_dictDataSource.ContainsKey(_key))
                {
                    fs = _dictDataSource[_key];
                }
                else
                {
                    fs = new FileOutlineViewDataSource(rootPath, _fileAdapter, outlineFile_FileDrop, outlineFile_AcceptDrop);
                    fs.RootNode.IsVirsual = isVirsual;
                    _dictDataSource[_key] = fs;
                }

                // The mode flags are reset on every call with a key, so a cached source cannot
                // keep a stale mode; calls without a key leave the flags untouched.
                if (key.IsNotEmpty())
                {
                    fs.IsFavoriteMode = key.Compare("#myfavorite#");
                    fs.IsSearchMode = key.Compare("#search#");
                }
            }

            return fs;
        }

        #endregion

        #region 初始化目录列表


        /// <summary>
        /// Rebuilds the left catalog from the summary JSON. First it stores the SD card facts on
        /// the adapter, then it builds a fresh tree: a #translist# group and a #myphone# group
        /// holding favorites, the phone root, the built-in SD card, an optional external card and
        /// pictures. Finally it restores the previous selection or falls back to defaultItemKey. It
        /// re-posts itself to the main thread when needed.
        /// </summary>
        private void initoutlineCatalog(string json, string defaultItemKey,bool isExpandPhoto=false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                    {
                        initoutlineCatalog(json, defaultItemKey, isExpandPhoto);
                    });
                return;
            }

            try
            {
                var responseObj = JsonParser.ParseString(json);
                // The current selection is read before the data source is replaced, because the
                // reload drops it. With no selected row the default key is used; a selected row
                // that is not an AirFileNode gives an empty key.
                var selectedItem = outlineCatalog.ItemAtRowEx(outlineCatalog.SelectedRow).ToObject<AirFileNode>();
                var selectedItemKey = outlineCatalog.SelectedRow == -1 ? defaultItemKey : (selectedItem != null ? selectedItem.Name : "");

                #region 先初始化SD卡信息
                if (responseObj != null)
                {
                    _fileAdapter.Support_SDCard = responseObj.GetInt("support_sdcard") == 1;
                    // The string "no" means the card is absent and becomes an empty path; later
                    // steps test for emptiness.
                    _fileAdapter.SDCard_Path = responseObj.GetString("sd", false) == "no" ? "" : responseObj.GetString("sd", false);
                    _fileAdapter.Ex_SDCard_Path = responseObj.GetString("ex_sd", false) == "no" ? "" : responseObj.GetString("ex_sd", false);
                    // The external card URI is kept only when an external path was reported.
                    _fileAdapter.Ex_SDCard_Uri = _fileAdapter.Ex_SDCard_Path.IsNotEmpty() ? responseObj.GetString("ex_sd_uri", false) : "";
                    // The size block is optional; without it the four size fields keep their
                    // earlier values.
                    var sizeObj = responseObj.GetObject("size");
                    if (sizeObj != null)
                    {
                        _fileAdapter.SD_TotalSize = sizeObj.GetLong("sd_size");
                        _fileAdapter.EX_SD_TotalSize = sizeObj.GetLong("ext_sd_size");
                        _fileAdapter.SD_AvailSize = sizeObj.GetLong("sd_avail");
                        _fileAdapter.EX_SD_AvailSize = sizeObj.GetLong("ext_sd_avail");
                    }
                }
                #endregion

                // The catalog source is built anew on each call and is not put in _dictDataSource.
                FileOutlineViewDataSource _catalogDataSource = new FileOutlineViewDataSource("#catalog#", _fileAdapter, null, null, false);
                var rootNode = _catalogDataSource.RootNode;

                #region 组装数据
                //传输列表文件夹
                AirFileNode transCatalogFolder = new AirFileNode
                {
                    Title = "File_TranslistCatalog_Title".LocalString(),
                    FileType = AndroidFileTypes.Directory,
                    Name = "#translist#",
                    IsGroup = true,
                    IsLoad = false
                };
                // The in-transfer count is taken from the transfer table's row count at the moment
                // of rebuilding and is not updated afterwards.
                transCatalogFolder.AddChild(new AirFileNode
                {
                    Title = "File_IsTransCatalog_Title".LocalString(),
                    Name = "#istrans#",
                    FileType = AndroidFileTypes.File,
                    DisplayIcon = "trans_icon.png".LocalImage(),
                    DisplayCount = (int)tableViewTrans.RowCount
                }, false);
                rootNode.AddChild(transCatalogFolder, false);


                //我的设备
                AirFileNode myDeviceCatalog = new AirFileNode
                {
                    Title = "File_MyDeviceCatalog_Title".LocalString(),
                    FileType = AndroidFileTypes.Directory,
                    Name = "#myphone#",
                    IsGroup = true,
                    IsLoad = false
                };
                myDeviceCatalog.AddChild(new AirFileNode
                {
                    Title = "File_MyFavorite_Title".LocalString(),
                    Name = "#myfavorite#",
                    FileType = AndroidFileTypes.File,
                    DisplayIcon = "ic_collection.png".LocalImage()
                }, false);
                myDeviceCatalog.AddChild(new AirFileNode
                {
                    Title = "File_Phone_MenuItem_Title".LocalString(),
                    Name = AirFileAdapter.RootPath,
                    FileType = AndroidFileTypes.File,
                    DisplayIcon = "phone_icon.png".LocalImage(),
                }, false);
                // The tip reads "available / total", formatted by FileHelper; the side text shows
                // free space only when it is above zero.
                myDeviceCatalog.AddChild(new AirFileNode
                {
                    Title = "File_Builtin_SD_MenuItem_Title".LocalString(),
                    Name = _fileAdapter.SDCard_Path,
                    FileType = AndroidFileTypes.File,
                    DisplayIcon = "sd_icon.png".LocalImage(),
                    DisplayTip = FileHelper.FormatFileSize(_fileAdapter.SD_AvailSize) + " / " + FileHelper.FormatFileSize(_fileAdapter.SD_TotalSize),
                    DisplayText = _fileAdapter.SD_AvailSize > 0 ? FileHelper.FormatFileSize(_fileAdapter.SD_AvailSize) : ""
                }, false);
                //外置SD卡
                if (_fileAdapter.Ex_SDCard_Path.IsNotEmpty())
                {
                    // The external card entry appears only when a path was reported, that is, when
                    // ex_sd was present and not "no".
                    myDeviceCatalog.AddChild(new AirFileNode
                    {
                        Title = "File_Outer_SD_MenuItem_Title".LocalString(),
                        Name = _fileAdapter.Ex_SDCard_Path,
                        FileType = AndroidFileTypes.File,
                        Uri = _fileAdapter.Ex_SDCard_Uri,
                        DisplayIcon = "sd_icon.png".LocalImage(),
                        DisplayTip = FileHelper.FormatFileSize(_fileAdapter.EX_SD_AvailSize)
                                        + " / " + FileHelper.FormatFileSize(_fileAdapter.EX_SD_TotalSize),
                        DisplayText = _fileAdapter.EX_SD_AvailSize > 0 ? FileHelper.FormatFileSize(_fileAdapter.EX_SD_AvailSize) : ""
                    }, false);
                }
                //图片
                AirFileNode photoNode = new AirFileNode
                {
                    Title = "File_Picture_MenuItem_Title".LocalString(),
                    Name = "#picture#",
                    FileType = AndroidFileTypes.Directory,
                    DisplayIcon = "photo_icon.png".LocalImage(),
                    DisplayCount = _fileAdapter.Photos != null ? _fileAdapter.Photos.Count : 0
                };
                //加载图片库
                if (_fileAdapter.PhototsLibrary.Count > 0)
                {
                    // With a loaded photo library, the album nodes become children right away and
                    // the node is marked as not needing a load.
                    photoNode.IsLoad = false;
                    photoNode.AddChilds(_fileAdapter.PhototsLibrary);
                }
                myDeviceCatalog.AddChild(photoNode, false);
                rootNode.AddChild(myDeviceCatalog, false);
                #endregion

                //赋值
                outlineCatalog.DataSource = _catalogDataSource;
                // ReloadData must come before ExpandItem and RowForItem, or the outline would not
                // know the new nodes.
                outlineCatalog.ReloadData();

                //默认展开传输文件和我的设备
                outlineCatalog.ExpandItem(transCatalogFolder, isExpandPhoto);
                outlineCatalog.ExpandItem(myDeviceCatalog, isExpandPhoto);

                //选中原来选中项
                string itemKey = selectedItemKey;
                // When the key matches both the default key and AirFileAdapter.SDcardPath under
                // Compare, it is replaced by the device's real SD card path, which is the Name
                // given to the built-in card node.
                if (itemKey.Compare(defaultItemKey) && itemKey.Compare(AirFileAdapter.SDcardPath))
                {
                    itemKey = _fileAdapter.SDCard_Path;
                }
                var currNode = rootNode.FindName(itemKey);
                // A node that exists but has no visible row, for example under a collapsed parent,
                // is treated as not found.
                if (currNode != null && outlineCatalog.RowForItem(currNode) == -1)
                {
                    currNode = null;
                }
                //如果没有找到或者行数为-1，则定位到默认
                if (currNode == null && !itemKey.Compare(defaultItemKey))
                {
                    itemKey = defaultItemKey;
                    currNode = rootNode.FindName(itemKey);
                }
                if (currNode != null)
                {
                    #region 刷新我的收藏文件夹(必须放在选中行之前)

                    // Favorites are refreshed here unless favorites is itself the target. Its
                    // cached source is reused or created in favorite mode.
                    if (!currNode.IsEquals("#myfavorite#"))
                    {
                        FileOutlineViewDataSource dataSource = getDataSource("#myfavorite#", true, "#myfavorite#");
                        if (dataSource != null)
                        {
                            refreshMyFavorites(dataSource.RootNode.Root);
                        }
                    }
                    #endregion

                    var row = outlineCatalog.RowForItem(currNode);
                    if (row != -1)
                    {
                        // The row is handed to both selection helpers in this order, together with
                        // the node for the first one.
                        outlineCatalogSelectRow(row, false, currNode);
                        selectoutlineCatalogRow(row);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so the catalog can be left partly
                // rebuilt.
                Log.Warning(ex, "initbtnRootPath");
            }
        }
        #endregion
        #region 设置工具按钮的启用状态

        /// <summary>
        /// Sets the main toolbar to status, with two overrides: btnLeft stays off when there is no
        /// root node or the root node is the device root, and btnRefresh stays off in search mode.
        /// Example: status true while searching inside a subfolder gives btnLeft on and btnRefresh
        /// off.
        /// </summary>
        private void setToolButtonsInitStatus(bool status)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setToolButtonsInitStatus(status);
                });
                return;
            }

            btnViewModelPhoto.Enabled = status;
            btnViewModel.Enabled = status;
            txtSearch.Enabled = status;
            btnDelete.Enabled = status;
            btnNewFolder.Enabled = status;
            btnUpload.Enabled = status;
            btnDownload.Enabled = status;
            btnMyFavorite.Enabled = status;
            btnEdit.Enabled = status;
            if (_outlineFileDelegate.RootNode == null
                    || _outlineFileDelegate.RootNode.IsRoot)
            {
                btnLeft.Enabled = false;
            }
            else
            {
                btnLeft.Enabled = status && !_outlineFileDelegate.RootNode.IsRoot;
            }

            if (_outlineFileDelegate.DataSource.IsSearchMode)
            {
                btnRefresh.Enabled = false;
            }
            else
            {
                btnRefresh.Enabled = status;
            }
        }

        #endregion

        #region 显示设备没有授权的提示

        /// <summary>
        /// fromModule is used only in the log line. The authorization guide is drawn into the
        /// shared failure image, and the main lists and path bar are hidden while the side catalog
        /// stays usable.
        /// </summary>
        private void showDeviceNotAuthorizeTip(string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showDeviceNotAuthorizeTip(fromModule);
                });
                return;
            }

            Log.Debug("showDeviceNotAuthorizeTip->{0}", fromModule);
            hideGuidTip("showAuthorizeTip");    //隐藏引导

            // The shared failure image is filled by WinHelper, with an empty string as the second
            // argument.
            WinHelper.SetFileAuthorizeGuid(imgLoadSystemRootFail.ToObject<tbDrawItemsImage>(), "");

            setViewHidden(viewContent, false);
            viewLoadSystemRootFail.Hidden = false;
            // Disables search and the file actions; btnViewModelPhoto, btnLeft and btnRefresh keep
            // whatever state they had.
            setToolStatusDisabled();

            //只隐藏主列表，倍侧列表可以继续显示
            browserFile.Hidden = true;
            scrOutlineFile.Hidden = true;
            scrbrowserPhoto.Hidden = true;
            pathControll.Hidden = true;

            viewAuthorize.Hidden = true;
            setViewHidden(viewTrans, true);
        }

        #endregion

        #region 显示没有照片的提示

        /// <summary>
        /// Uses the same panel layout as the authorization tip, but with an empty-content picture
        /// and text drawn by setimgLoadSystemRootFail.
        /// </summary>
        private void showNoPhotoDataTip(string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showNoPhotoDataTip(fromModule);
                });
                return;
            }

            Log.Debug("showNoPhotoDataTip->{0}", fromModule);
            hideGuidTip("showAuthorizeTip");    //隐藏引导
            setimgLoadSystemRootFail("pic_file_empty".LocalImage(), "File_No_Content_Tip".LocalString());
            setViewHidden(viewContent, false);
            viewLoadSystemRootFail.Hidden = false;
            setToolStatusDisabled();

            //只隐藏主列表，倍侧列表可以继续显示
            browserFile.Hidden = true;
            scrOutlineFile.Hidden = true;
            scrbrowserPhoto.Hidden = true;
            pathControll.Hidden = true;

            viewAuthorize.Hidden = true;
            setViewHidden(viewTrans, true);
        }

        #endregion

        #region 设置加载失败

        /// <summary>
        /// Replaces the failure drawing with one image and a caption 30 points below it. Unlike the
        /// other drawing helpers, it leaves AllowResize as it was.
        /// </summary>
        private void setimgLoadSystemRootFail(NSImage image, string tip)
        {
            tbDrawItemsImage leftImage = imgLoadSystemRootFail.ToObject<tbDrawItemsImage>();
            leftImage.Reset();

            leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = image
                });
            leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = tip,
                    TopMargin = 30
                });

            leftImage.NeedsDisplay = true;
            leftImage.RebindCursor();
        }

        #endregion

        #region 提示文件权限错误(5x授权提示)for android5.x

        /// <summary>
        /// 提示文件权限错误(5x授权提示)
        /// </summary>
        ///<param name="refreshView">是否刷新当前视图,不刷新想再点取消导航栈就彻底混淆了</param>
        private void showAlertEx_SDAuthorizeGuidFor5x(string fromModule, bool refreshView = true)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showAlertEx_SDAuthorizeGuidFor5x(fromModule, refreshView);
                });
                return;
            }

            hideGuidTip("showEx_SDAuthorizeGuidFor5x");    //隐藏引导

            var authorize = new Android5xAuthorizeController(_fileAdapter, refreshView);
            // The close handler is attached before the alert is shown, so closing always ends the
            // sheet through AppDelegate and drops the local reference.
            authorize.Window.WillClose += (sender1, e1) =>
                {
                    AppDelegate.Share.EndSheet(authorize.Window);
                    authorize = null;
                };

            AirSocket.Shares.ShowAlert(authorize);
        }

        #endregion

        #region 提示文件权限错误(4x及以下授权提示)
        /// <summary>
        /// 提示文件权限错误(4x及以下授权提示)
        /// </summary>
        private void showAlertEx_SDAuthorizeGuidFor4x4(bool showOption)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showAlertEx_SDAuthorizeGuidFor4x4(showOption);
                });
                return;
            }

            // The prompt is keyed by the current device's ID; showOption is passed straight to the
            // window controller.
            var authorize = new File4x4PromptWindowController(_device.DeviceID, showOption);
            authorize.Window.WillClose += (sender, e) =>
                {
                    AppDelegate.Share.EndSheet(authorize.Window);
                    authorize = null;
                };

            AirSocket.Shares.ShowAlert(authorize);
        }

        #endregion

        #region 显示连接设备失败的提示

        /// <summary>
        /// isLinkFail chooses between the link-failure and load-failure texts. The failure text is
        /// shown in viewAuthorize, and this tip hides more panels than the others: status bar,
        /// collection list, failure and transfer views as well.
        /// </summary>
        private void showLinkeDeviceFailTip(bool isLinkFail, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showLinkeDeviceFailTip(isLinkFail, fromModule);
                });
                return;
            }

            Log.Debug("showLinkeDeviceFailTip->{0}", fromModule);
            hideGuidTip("showLoadNodeFailTip");    //隐藏引导
            if (isLinkFail)
            {
                settxtGetFileFailValue("File_LoadNode_Link_Fail".LocalString());
            }
            else
            {
                settxtGetFileFailValue("File_LoadNode_Fail".LocalString());
            }
            setViewHidden(viewContent, false);
            viewAuthorize.Hidden = false;
            setToolStatusDisabled();

            browserFile.Hidden = true;
            scrOutlineFile.Hidden = true;
            viewStatus.Hidden = true;
            scrbrowserPhoto.Hidden = true;
            scrCollectFile.Hidden = true;
            viewLoadSystemRootFail.Hidden = true;

            setViewHidden(viewFail, true);
            setViewHidden(viewTrans, true);
        }
        #endregion

        #region 显示没有系统根目录权限的提示

        /// <summary>
        /// Shows the no-permission guide in the shared failure image and hides the file, photo and
        /// collection lists, status bar, authorization, failure and transfer views.
        /// </summary>
        private void showSystemRootNotPermissionTip()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showSystemRootNotPermissionTip();
                });
                return;
            }

            hideGuidTip("showSystemRootNotPermissionTip");    //隐藏引导

            setGetSystemRootFailGuid(imgLoadSystemRootFail.ToObject<tbDrawItemsImage>());

            setViewHidden(viewContent, false);
            viewLoadSystemRootFail.Hidden = false;
            setToolStatusDisabled();
            //只隐藏主列表，倍侧列表可以继续显示
            scrOutlineFile.Hidden = true;
            browserFile.Hidden = true;
            viewStatus.Hidden = true;
            scrbrowserPhoto.Hidden = true;
            scrCollectFile.Hidden = true;

            viewAuthorize.Hidden = true;
            setViewHidden(viewFail, true);
            setViewHidden(viewTrans, true);
        }

        /// <summary>
        /// Leaves btnViewModelPhoto, btnLeft and btnRefresh untouched, unlike
        /// setToolButtonsInitStatus.
        /// </summary>
        private void setToolStatusDisabled()
        {
            txtSearch.Enabled = false;
            btnDelete.Enabled = false;
            btnNewFolder.Enabled = false;
            btnUpload.Enabled = false;
            btnDownload.Enabled = false;
            btnViewModel.Enabled = false;
            btnMyFavorite.Enabled = false;
            btnEdit.Enabled = false;

        }
        #endregion

        #region 设置获取系统目录错误的引导

        /// <summary>
        /// A null image is skipped. Otherwise a resizable warning picture with permission text 30
        /// points below is drawn.
        /// </summary>
        private void setGetSystemRootFailGuid(tbDrawItemsImage leftImage)
        {
            if (leftImage != null)
            {
                leftImage.Reset();
                leftImage.AllowResize = true; //可以调整大小

                leftImage.DrawItems.Add(new DrawControl
                    {
                        DrawType = DrawControlTypeEnum.Image,
                        Content = ResourcesHelper.GetImage("file_warn_manager.png")
                    });
                leftImage.DrawItems.Add(new DrawControl
                    {
                        DrawType = DrawControlTypeEnum.Text,
                        Content = "File_No_Permission_Tip".LocalString(),
                        TopMargin = 30
                    });

                leftImage.NeedsDisplay = true;
                leftImage.RebindCursor();
            }
        }

        #endregion

        #region 设置txtGetFileFail文本框的内容
        /// <summary>
        /// ToLinkNodes splits the text into nodes, each with a display Value, a Location and an
        /// optional link Key. Links recorded on the delegate from the previous text are removed
        /// first, then the joined text is set, then a Link attribute is added over each keyed
        /// node's range, and the nodes are stored on the delegate for the next call.
        /// </summary>
        private void settxtGetFileFailValue(string text)
        {
            var nodes = text.ToLinkNodes();
            var _delegate = txtGetFileFail.Delegate == null ? null : txtGetFileFail.Delegate as TBTextViewDelegate;
            if (_delegate != null && _delegate.AttributeNodes != null)
            {
                foreach (var item in _delegate.AttributeNodes)
                {
                    if (item.Key.IsNotEmpty())
                    {
                        // The old ranges are removed before Value is replaced, while they still
                        // match the text in storage.
                        txtGetFileFail.TextStorage.RemoveAttribute(NSStringAttributeKey.Link,
                                                                new NSRange(item.Location, item.Value.Length));
                    }
                }
            }
            txtGetFileFail.Value = nodes.ToJoin();
            txtGetFileFail.NeedsDisplay = true;
            foreach (var item in nodes)
            {
                if (item.Key.IsNotEmpty())
                {
                    // Link attributes are added after Value is set, because setting the text would
                    // discard attributes already on the old storage.
                    txtGetFileFail.TextStorage.AddAttribute(NSStringAttributeKey.Link,
                                                            new NSString(item.Key),
                                                            new NSRange(item.Location, item.Value.Length));
                }
            }
            if (_delegate != null)
            {
                _delegate.AttributeNodes = nodes;
            }

            nodes.Clear();
        }

        #endregion
        #endregion
    }
}
