/*
 * Handles USB plug and unplug callbacks and records device vendor IDs in the user's adb_usb.ini.
 * The callbacks are static methods that the singleton wraps in delegates of an unmanaged stdcall
 * signature. When a device is found, the native array handle is read as dictionaries. Each new
 * "vid" is appended to the ini file and to a cached copy of its content. If anything was added, an
 * adb kill-server command is run through bash. The cache is filled lazily from the file on home
 * directory lookups made with AppKit's NSHomeDirectory. UsingMicrophoneState tracks which device
 * is using a microphone.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Foundation;  
using AppKit;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// USB 设备检测器
    /// 负责监听USB插拔.
    /// </summary>
    public class USBDetector
    {
 
        #region External Function

        /// <summary>
        /// This delegate has a stdcall native signature, so its instances can be marshalled as
        /// function pointers that receive one raw handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void IOServiceMatchedCallback( IntPtr obj) ;

        private delegate IntPtr NSHomeDirectoryDelegate();

        [DllImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSHomeDirectory")]
        private static extern IntPtr NSHomeDirectory();

        #endregion

        #region Definition
		 private static USBDetector sharedInstance = null;
        /// <summary>
        /// This lock object is created in the static constructor, which runs before Instance can
        /// lock on it.
        /// </summary>
        private static  object syncObj;
        private static string adbIniContent;
        private delegate void NewCrashDataDelegate(IOServiceMatchedCallback findCallBack,IOServiceMatchedCallback lostCallback);

        IOServiceMatchedCallback   usbFindCallBack;

        IOServiceMatchedCallback   usbLostCallBack;
        
        #endregion

        public static  USBDetector  Instance
        {
            get {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both saw null from each constructing
                // one.
                if( sharedInstance == null ) {
                    lock( syncObj ) {
                        if( sharedInstance == null ) {
                            sharedInstance = new USBDetector();
                        }
                    }
                }
                return sharedInstance;
            }
        }

        private USBDetector()
        {
				// The delegates are stored in instance fields so they stay referenced for as long
				// as the singleton lives.
				usbFindCallBack = USBPluginFindCallBack;

                usbLostCallBack = USBPluginLostCallBack;
            
            Common.IsLessMacOS10x08();
        }

        public void Begin()
        {
        }

        /// <summary>
        /// 回调插入
        /// </summary>
        /// <param name="obj">Object.</param>
        static void USBPluginFindCallBack( IntPtr obj )
        {
            Log.Debug("USB device plugged in");
            if ( obj != IntPtr.Zero ) {
                // The handle is treated as an NSArray of NSDictionary and converted into a managed
                // array before the vendor IDs are written.
                var value = NSArray.ArrayFromHandle<NSDictionary>(obj);
                var msg = "USB devices matched";
                Log.Debug(msg, value);
                WriteVidsToAdbIni(value);
            }
        }

        /// <summary>
        /// 回调拔出
        /// </summary>
        /// <param name="obj">Object.</param>
        static void USBPluginLostCallBack( IntPtr obj )
        {
            Log.Debug("USB device unplugged");
        }

        #region Additional test attribute 

        /// <summary>
        /// adb_usb.ini 内容
        /// </summary>
       public static string ADBIniContent
        {
            get{
                // The file is read only while the cache is empty. If the file is missing or empty,
                // every read repeats the lookup and creates the .android folder again.
                if( adbIniContent.IsEmpty() ) {
                
                var dataPath =  USBDetector.NSHomeDirectory();
                var dataIni = Path.Combine( NSString.FromHandle(dataPath), Constants.DotAndroidFolder );
                var ini = Path.Combine(dataIni, Constants.ADBIniFile);
                Folder.CreateFolder( dataIni );
                if( File.Exists(ini) ) {
                    adbIniContent = File.ReadAllText( ini );
                }
                }
                return adbIniContent;
            }
			set{
				adbIniContent = value;
			}
		}

		public static bool WriteVidToAdbIni(string vid)
		{
			var result = false;
			try
			{
				// A vid is skipped when vid.Compare("\n") holds or when the cached content already
				// contains it. The third argument to ContainsEx is false.
				if (!vid.Compare("\n") && !ADBIniContent.ContainsEx(vid, false))
				{
					var filePath = Path.Combine(Path.Combine(NSString.FromHandle(USBDetector.NSHomeDirectory()), Constants.DotAndroidFolder), Constants.ADBIniFile);
					var content = vid + "\r\n";
					// The cache is extended before the file write, so later checks in this process
					// treat the vid as present even if the append throws.
					ADBIniContent += content;
					using (var filestream = new FileStream(filePath, FileMode.Append))
					{
					 		var data = System.Text.Encoding.UTF8.GetBytes(content);
                                filestream.Write(data, 0, data.Length);
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Write_adb_ini_fail");
			}
			return result;
		}

		private static void WriteVidsToAdbIni(NSDictionary[] devices)
		{
			try
			{
				// An empty array does nothing. A null array throws, and the exception is caught
				// and logged below.
				if (devices.Length != 0)
				{
					var filePath = Path.Combine(Path.Combine(NSString.FromHandle(USBDetector.NSHomeDirectory()), Constants.DotAndroidFolder), Constants.ADBIniFile);
					var changed = false;
					Folder.CreateFolder(Path.GetDirectoryName(filePath));
					// A single stream in Append mode serves the whole loop, creating the file if
					// needed. The folder is created first on the line above.
					using (var filestream = new FileStream(filePath, FileMode.Append))
					{
						for (uint i = 0; i < devices.Length; i++)
						{
							// A dictionary with no "vid" value makes ToString throw. The catch
							// then ends processing, so the remaining devices are skipped and adb
							// is not restarted.
							var vid = devices[i].ValueForKey((NSString)"vid").ToString();
							if (!vid.Compare("\n") && !ADBIniContent.ContainsEx(vid, false))
							{
								var content = vid + "\r\n";
								ADBIniContent += content;
								var data = System.Text.Encoding.UTF8.GetBytes(content);
								filestream.Write(data, 0, data.Length);
								changed = true;
							}
						}
					}
					if (changed)
					{
						var fileSystemPath = ResourcesHelper.GetFile("testrowan", "row");
						// Each single quote in the path is replaced with '\'' so bash reads the
						// whole path as one quoted word. For example, a'b becomes 'a'\''b'. A null
						// path becomes an empty quoted string.
						var updateCmd = System.String.Format("adb -c  '{0}'  kill-server", (fileSystemPath ?? "").Replace("'", "'\\''"));
						AirHelper.DoTask("bash", new string[] {
							"-c",
							updateCmd
						});
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Write_usb_vids_fail");
			}
		}
		#endregion

        #region Constructors
        /// <summary>
        /// This sets the lock object and makes the ini cache an empty string rather than null
        /// before any static member is used.
        /// </summary>
        static USBDetector()
        {
			syncObj=new object();
        	adbIniContent="";
        }
        #endregion
    }

    /// <summary>
    /// This class records which device is using a microphone and whether it is in use.
    /// </summary>
    public class UsingMicrophoneState
    {
        private string deviceId;
        public  string DeviceID
        {
            get{
                return deviceId;
            }
            set{
                deviceId  =value;
            }
        }

        private bool isUsing;
        public  bool IsUsing{
            get{
                return isUsing;
            }
            set{
                isUsing = value;
            }
        }

         public   void Set( string deviceId, bool state )
        {
            // A release is ignored when it comes from a device other than the recorded one. For
            // example, with DeviceID "A", Set("B", false) changes nothing, while Set("A", false)
            // clears IsUsing and keeps "A". Set("B", true) always takes over.
            if( !state && DeviceID.IsNotEmpty() && !DeviceID.Compare(deviceId)) {
                return;
            }
            DeviceID = deviceId;
            IsUsing = state;
        }
    }
}
