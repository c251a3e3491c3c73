/*
 * Adds and removes the running app bundle from the macOS session login-items list through
 * LaunchServices shared-file-list calls, and turns a helper's launch-at-login state on or off
 * through ServiceManagement. The static constructor reads three CoreServices constants once, and
 * both list methods depend on them. Each list method creates its own list reference, works on it,
 * then releases it. All three public methods catch and log exceptions, so no exception reaches the
 * caller.
 */
using System;
using System.Runtime.InteropServices;
using CoreFoundation;
using Foundation;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
    public static class Startup
    {
        /// <summary>
        /// These signatures pass every CoreFoundation object as a raw IntPtr, so the marshaller
        /// does nothing about ownership; the callers below release what they own.
        /// </summary>
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListCreate")]
        public static extern IntPtr LSSharedFileListCreate(IntPtr inAllocator, IntPtr inListType, IntPtr listOptions);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "CFRelease", CharSet = CharSet.Unicode)]
        public static extern void CFRelease(IntPtr cf);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListInsertItemURL")]
        public static extern IntPtr LSSharedFileListInsertItemURL(IntPtr inList, IntPtr insertAfterThisItem, IntPtr inDisplayName, IntPtr inIconRef, IntPtr inURL, IntPtr inPropertiesToSet, IntPtr inPropertiesToClear);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListItemRemove")]
        public static extern IntPtr LSSharedFileListItemRemove(IntPtr inList, IntPtr inItem);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListItemResolve")]
        public static extern IntPtr LSSharedFileListItemResolve(IntPtr inItem, IntPtr inFlags, IntPtr outUrl, IntPtr outRef);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListCopySnapshot")]
        public static extern IntPtr LSSharedFileListCopySnapshot(IntPtr inList, IntPtr seed);

        [DllImport("/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement", EntryPoint = "SMLoginItemSetEnabled")]
        public static extern bool SMLoginItemSetEnabled(IntPtr aId, bool aEnabled);

        private static IntPtr kLSSharedFileListItemHiddenKey;
        /// <summary>
        /// Passed as the insert-after item, so a new entry goes at the end of the list.
        /// </summary>
        private static IntPtr kLSSharedFileListItemLast;
        /// <summary>
        /// Selects the per-user session login-items list when passed to LSSharedFileListCreate.
        /// </summary>
        private static IntPtr kLSSharedFileListSessionLoginItems;

        //在初始化该类时，可以把一些私用变量在静态初始化，如从另一个动态库中获取函数句柄。
        static Startup()
        {
            // The constants are exported data symbols, not functions, so their values are read
            // from CoreServices once at type initialization.
            IntPtr hLib = Dlfcn.dlopen("/System/Library/Frameworks/CoreServices.framework/CoreServices", 0);
            // GetIntPtr reads the pointer stored at each exported symbol, which gives the CFString
            // value itself rather than the symbol's address.
            kLSSharedFileListItemHiddenKey = Dlfcn.GetIntPtr(hLib, "kLSSharedFileListItemHidden");
            kLSSharedFileListItemLast = Dlfcn.GetIntPtr(hLib, "kLSSharedFileListItemLast");
            kLSSharedFileListSessionLoginItems = Dlfcn.GetIntPtr(hLib, "kLSSharedFileListSessionLoginItems");
        }
        public static void EnableLogInItem()
        {
            try
            {
                // A zero allocator selects the default allocator. Under the Create rule this
                // method owns the returned list reference and releases it below.
                var that = LSSharedFileListCreate(IntPtr.Zero, kLSSharedFileListSessionLoginItems, IntPtr.Zero);
                // Inserts the main bundle's URL after the last entry, so the app appears at the
                // end of the login items. No display name, icon or properties are set.
                IntPtr itemRef = LSSharedFileListInsertItemURL(that, kLSSharedFileListItemLast, IntPtr.Zero, IntPtr.Zero, NSBundle.MainBundle.BundleUrl.Handle, IntPtr.Zero, IntPtr.Zero);

                // The inserted item reference comes back owned, so it is released once it is no
                // longer needed, followed by the list.
                CFRelease(itemRef);
                CFRelease(that);
            }
            catch (Exception e)
            {
                Log.Warning(e, $"CLASS_NAME -  Exception");
            }
        }
        /// <summary>
        /// Returns true when at least one matching item was removed. Returns false when nothing
        /// matched or an exception was caught.
        /// </summary>
        public static bool DisenableLoginItem()
        {
            bool ret = false;
            try
            {
                var that = IntPtr.Zero;
                var snapshot = IntPtr.Zero;
                that = LSSharedFileListCreate(IntPtr.Zero, kLSSharedFileListSessionLoginItems, IntPtr.Zero);
                // The snapshot is an array of the list's items. Removals below go to the list,
                // which lets the loop walk the snapshot while items are being removed.
                snapshot = LSSharedFileListCopySnapshot(that, IntPtr.Zero);

                var loginItems = NSArray.ArrayFromHandle<NSObject>(snapshot);
                for (uint i = 0; i < loginItems.Length; ++i)
                {
                    NSObject nsObject = loginItems[i];
                    // An item matches when its description text contains the app name. Every such
                    // entry is removed, not just the first.
                    if (nsObject.Description.Contains(SeldeVia.Common.App_Name))
                    {
                        LSSharedFileListItemRemove(that, nsObject.Handle);
                        ret = true;
                    }
                }

                // The snapshot and the list are both owned references, so both are released after
                // the loop.
                CFRelease(snapshot);
                CFRelease(that);
            }
            catch (Exception e)
            {
                Log.Warning(e, $"CLASS_NAME -  Exception");
            }
            return ret;
        }

        /// <summary>
        /// Returns the ServiceManagement result for the helper identifier. Returns false if
        /// building the identifier string or the call throws.
        /// </summary>
        public static bool SMLoginItemSetEnabledHelper(bool aEnabled)
        {
            var ret = false;
            try
            {
                // The identifier is wrapped in a CFString so that its native handle can be passed.
                ret = SMLoginItemSetEnabled(new CFString(SeldeVia.Common.GarroVikHelperIdentifier).Handle, aEnabled);
                Log.Information("CLASS_NAME - SMLoginItemSetEnabled: {enabled}, Success Flag: {ret}", aEnabled, ret);
            }
            catch (Exception e)
            {
                Log.Warning(e, $"CLASS_NAME -  Exception");
            }
            return ret;
        }
    }
}
