/*
 * Holds the state of a single file operation: the operation kind, source and destination paths,
 * the target node, the adapter, stage state, message and size/progress counters, plus a small
 * holder for a batch result code and stop flag. The constructors fix the operation, target and
 * adapter, and every one of them chains to the parameterless constructor, which turns on
 * AllowCallback and ShowNotify. The Set overloads change state in place and return the same
 * instance so calls can be chained. Clone copies a fixed list of properties by reflection, and
 * Dispose drops references and empties the lists so the object can be released.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GarroVik
{
    /// <summary>
    /// 批量操作属性
    /// </summary>
	public class AirFileBatchAttrible
    {
        /// <summary>
        /// 传输处理方法返回值
        /// </summary>
        public int ApplyCode { get; set; }

        /// <summary>
        /// 停止传输
        /// </summary>
        public bool StopTrans { get; set; }
    }

    /// <summary>
    /// 阶段、文件传输参数
    /// </summary>
    public class AirFileOperateArgs
    {
        /// <summary>
        /// 文件服务器 发送通知的回调
        /// </summary>
        public OperateFileHandler OperateCallback;

        /// <summary>
        /// Backing field for Target; the constructors write it directly rather than going through
        /// the property.
        /// </summary>
        private AirFileNode _target;
        /// <summary>
        /// Has no public setter, so only the constructors that take an adapter assign it; objects
        /// built by the two-argument or parameterless constructors keep a null Adapter until
        /// Dispose clears it again.
        /// </summary>
        private AirFileAdapter _adapter;

        /// <summary>
        /// 清除内存占用
        /// </summary>
        public void Dispose()
        {
            // Only reference-typed members are released here; State, sizes, counters and flags
            // keep their values, and Dispose can be called more than once without error.
            OriginalNode = null;
            Tag = null;
            OperateCatalog = null;
            Target = null;
            _adapter = null;
            TransItem = null;
            // Clear empties the list object itself, so any other holder of the same list instance
            // sees it empty too, not just this object.
            if (SourceFiles != null)
            {
                SourceFiles.Clear();
            }
            SourceFiles = null;
            if (RefreshNodes != null)
            {
                RefreshNodes.Clear();
            }
            RefreshNodes = null;
        }


        /// <summary>
        /// 克隆自己返回新对象
        /// </summary>
        /// <returns></returns>
        public AirFileOperateArgs Clone()
        {
            AirFileOperateArgs arg = new AirFileOperateArgs();
            try
            {
                System.Type t = arg.GetType();
                // Properties are matched by name, so anything not listed (Operate, Adapter,
                // TransItem, SourceFiles, Counter, ProgressValue and so on) keeps the defaults of
                // a new object, including AllowCallback and ShowNotify set to true. Target is
                // copied as a reference, so both objects share one node.
                string[] properties = { "FileSize", "ReceivedSize", "State", "CreateTime", "SourceFile", "Message", "Target", "DestFile" };
                foreach (string p in properties)
                {
                    PropertyInfo info = t.GetProperty(p);
                    // A name with no matching property or without both accessors is skipped
                    // silently instead of throwing.
                    if (info != null && info.CanWrite && info.CanRead)
                    {
                        object value = info.GetValue(this);
                        info.SetValue(arg, value);
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure is logged and the clone built so far is still returned, so callers may
                // receive a partially copied object.
                Log.Warning(exception.ToString(), new object[] { "AirFileOperateArgs.Clone" });
            }
            return arg;
        }

        public FileShowModeEnum UIShowMode { get; set; }
        /// <summary>
        /// 当前操作的提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 当前操作
        /// </summary>
        public AirFileOperateEnum Operate { get; set; }

        // 是否为下载操作
        public bool IsDownloadOperate
        {
            get
            {
                // Only these three operation kinds count as downloads; every other value,
                // including the default, yields false.
                return this.Operate == AirFileOperateEnum.Download || this.Operate == AirFileOperateEnum.DownloadPhoto || this.Operate == AirFileOperateEnum.DownloadThumbnail;
            }
        }

        /// <summary>
        /// 操作来自：一般来着JS，在接受消息后的再处理阶段将会再封装 SendMessage 时传入具体的值
        /// </summary>
        public AirFileOperateEnum CallFrom { get; set; }

        /// <summary>
        /// 记录文件操作阶段
        /// </summary>
        public AirCloudStateEnum State { get; set; }

        /// <summary>
        /// 标示是否需要发通知
        /// </summary>
        public bool ShowNotify { get; set; }

        public AirCloudStateEnum LastState { get; set; }

        public AirFileTransItem TransItem { get; set; }

        /// <summary>
        /// 最后目标文件
        /// </summary>
        public string DestFile { get; set; }

        /// <summary>
        /// 是否需要刷新virtual节点 开启同步文件
        /// </summary>
        public bool IsRefreshRoot { get; set; }

        /// <summary>
        /// 源文件
        /// </summary>
        public string SourceFile { get; set; }

        /// <summary>
        /// 用于上传批量文件
        /// </summary>
        public List<AirFileNode> SourceFiles { get; set; }


        public List<string>  RefreshNodes { get; set; }

        /// <summary>
        /// 是否需要刷新目标文件
        /// </summary>
        public bool IsRefresh { get; set; }

        /// <summary>
        /// 用于上传批量文件
        /// </summary>
        public AirFileNode OperateCatalog { get; set; }

        /// <summary>
        /// 是否剪切模式
        /// </summary>
        public bool IsCut { get; set; }
        /// <summary>
        /// 唯一请求ID：用于Http传入文件ID，批量上传的时候使用它区分每一个子上传文件的ID
        /// </summary>
        public string HashCode { get; set; }

        /// <summary>
        /// 临时文件
        /// </summary>
        public string TempFile
        {
            get
            {
                // Derived on every read, for example DestFile "a.jpg" gives "a.jpg.tmp"; a null
                // DestFile yields ".tmp" because concatenation treats null as empty.
                return this.DestFile + ".tmp";
            }
        }


        /// <summary>
        /// 附加参数
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// 最后创建时间
        /// </summary>
        public long CreateTime { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// 响应头中返回的Content-Length
        /// </summary>
        public long ContentLength { get; set; }

        /// <summary>
        /// 操作完成的数量：用于批量操作
        /// </summary>
        public int CompletedCount { get; set; }

        /// <summary>
        /// 源文件来着本地多看和批量操作里最后一个文件： 不管折叠到第几级，只要最后一级才允许显示进度
        /// </summary>
        public bool AllowCallback { get; set; }

        /// <summary>
        /// 最原始请求数据
        /// </summary>
        public AirFileNode OriginalNode { get; set; }

        /// <summary>
        /// 统计读取的字节数： 重要的全局变量 与 origin.ReceivedSize 统设置
        /// </summary>
        public int Counter { get; set; }
        /// <summary>
        /// 接收到的文件大小： 重要的全局变量 与 origin.Counter 统设置
        /// </summary>
        public long ReceivedSize { get; set; }

        public long WriteSize { get; set; }

        /// <summary>
        /// 目标文件节点
        /// </summary>
        public AirFileNode Target
        {
            get
            {
                return this._target;
            }
            set
            {
                this._target = value;
            }
        }

        /// <summary>
        /// 适配器
        /// </summary>
        public AirFileAdapter Adapter
        {
            get
            {
                return this._adapter;
            }
        }

        /// <summary>
        /// 操作的进度值
        /// </summary>
        public int ProgressValue { get; set; }

        public AirFileOperateArgs()
        {
            AllowCallback = true;
            ShowNotify = true;
        }
        /// <summary>
        /// Builds a new instance on every access, so changes made to one Empty result never show up
        /// in another.
        /// </summary>
        public static AirFileOperateArgs Empty { get { return new AirFileOperateArgs(); } }
        /// <summary>
        /// 统一的文件操作参数转换
        /// </summary>
        /// <param name="operate">文件操作类型</param>
        /// <param name="adapter">文件适配器</param>
        /// <param name="target">目标节点</param>
        /// <param name="sourceFile">源文件</param>
        /// <param name="destFile">目标</param>
        public AirFileOperateArgs(AirFileOperateEnum operate, AirFileAdapter adapter, AirFileNode target, string sourceFile, string destFile) : this()
        {
            this.Operate = operate;
            this._target = target;
            this._adapter = adapter;
            this.DestFile = destFile;
            this.SourceFile = sourceFile;
            // Only this constructor stamps CreateTime; objects built by the others keep zero until
            // a caller sets it.
            CreateTime = DateTimeHelper.CurrentUnixMilliseconds;
        }

        /// <summary>
        /// Unlike the constructor above, this one records an initial State but leaves DestFile and
        /// CreateTime unset.
        /// </summary>
        public AirFileOperateArgs(AirFileOperateEnum operate, AirFileAdapter adapter, AirFileNode target, AirCloudStateEnum state, string sourcefile) : this()
        {
            this.Operate = operate;
            this._target = target;
            this._adapter = adapter;
            this.State = state;
            this.SourceFile = sourcefile;
        }

        /// <summary>
        /// Same as the previous overload without a source file, so SourceFile and DestFile stay
        /// null and TempFile reads ".tmp".
        /// </summary>
        public AirFileOperateArgs(AirFileOperateEnum operate, AirFileAdapter adapter, AirFileNode target, AirCloudStateEnum state) : this()
        {
            this.Operate = operate;
            this._target = target;
            this._adapter = adapter;
            this.State = state;
        }

        /// <summary>
        /// 设置状态
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public AirFileOperateArgs Set(AirCloudStateEnum state)
        {
            // Returns this instead of a copy, so chained calls change the original object.
            this.State = state;
            return this;
        }

        /// <summary>
        /// 设置状态和提示
        /// </summary>
        /// <param name="state"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public AirFileOperateArgs Set(AirCloudStateEnum state, string message)
        {
            // Overwrites Message even when the new value is null, clearing any earlier text.
            this.State = state;
            this.Message = message;
            return this;
        }

        /// <summary>
        /// 操作类
        /// </summary>
        /// <param name="operate"></param>
        /// <param name="target"></param>
        public AirFileOperateArgs(AirFileOperateEnum operate, AirFileNode target) : this()
        {
            // Adapter stays null with this constructor, so callers that read Adapter must handle
            // null.
            this.Operate = operate;
            this._target = target;
        }
    }
}
