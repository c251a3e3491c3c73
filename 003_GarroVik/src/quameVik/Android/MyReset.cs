/*
 * Coordinates one-shot signals between threads through a static dictionary of manual-reset wait
 * handles. The handles are keyed by a group and item string and guarded by a single lock. WaitOne,
 * Set and Clear all go through GetOrSet, which creates, removes or disposes a handle depending on
 * whether an entry for the key already exists. Whichever Get or Set call reaches a key first
 * leaves a handle behind, and the next call for that key removes it.
 */
using System;
using System.Collections.Generic;

namespace quameVik.Android
{
    public class MyReset
    {
        protected static object mLockerReset = new object();
        protected static Dictionary<string, ManualEventWaitHandle> mDictReset = new Dictionary<string, ManualEventWaitHandle>();

        // Method
        public static ManualEventWaitHandle GetOrSet(ResetType type, string groupKey, string itemKey = "", double timeoutAsSecond = 0)
        {
            ManualEventWaitHandle retRest = null;
            lock (mLockerReset)
            {
                // The key is the group and item joined by '^'; for example, groupKey "dev1" with
                // the default itemKey gives "dev1^".
                var key = String.Format("{0}^{1}", groupKey, itemKey);

                MyLog.LogFile(String.Format("GetOrSet, type: {0}, timeout: {1}, key: {2}, {3}", type.ToString(), timeoutAsSecond, key, mDictReset.ContainsKey(key)), "MyReset");
                if (type == ResetType.Clear)
                {
                    // Clear ignores itemKey and matches every key that starts with groupKey, so
                    // "dev1" also clears "dev10^x". An empty or null groupKey clears nothing.
                    if (!string.IsNullOrEmpty(groupKey))
                    {
                        List<string> list = new List<string>();
                        foreach (var item in mDictReset)
                        {
                            if (item.Key.StartsWith(groupKey))
                            {
                                list.Add(item.Key);
                                Dispose(item.Value);
                            }
                        }

                        // Keys are removed in a second pass because the dictionary cannot be
                        // modified while it is being enumerated.
                        foreach (var item in list)
                        {
                            mDictReset.Remove(item);
                        }
                    }
                }
                else if (type == ResetType.Get)
                {
                    if (!mDictReset.ContainsKey(key))
                    {
                        // A new handle starts signaled, so the WaitOne that receives it returns
                        // true at once.
                        retRest = new ManualEventWaitHandle(true);
                        mDictReset[key] = retRest;
                    }
                    else
                    {
                        // An existing entry, left by an earlier Set or Get, is removed and null is
                        // returned, which WaitOne treats as already signaled.
                        var rest = mDictReset[key];
                        mDictReset.Remove(key);
                        Dispose(retRest);
                    }
                }
                else if (type == ResetType.Set)
                {
                    if (!mDictReset.ContainsKey(key))
                    {
                        // When Set arrives first it stores an unsignaled handle, which a later Get
                        // finds and removes.
                        retRest = new ManualEventWaitHandle(false);
                        mDictReset[key] = retRest;
                    }
                    else
                    {
                        // Otherwise the stored handle is removed and disposed, which signals it
                        // first if it is marked as waiting.
                        retRest = mDictReset[key];
                        mDictReset.Remove(key);
                        Dispose(retRest);
                    }
                }
            }

            return retRest;
        }

        protected static void Dispose(ManualEventWaitHandle item)
        {
            try
            {
                if (item == null) return;
                // Signalling before Close releases any thread blocked on the handle. Exceptions
                // are logged and swallowed, so callers holding the lock continue.
                if (item.IsWaiting)
                {
                    item.Set();
                }
                item.Close();
            }
            catch (Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "MyReset");
            }
        }

        public static bool WaitOne(string groupKey, string itemKey = "", double timeoutAsSecond = 0)
        {
            var waitHandle = GetOrSet(ResetType.Get, groupKey, itemKey, timeoutAsSecond);
            // Null means an entry already existed for the key, and this is reported as success
            // without waiting.
            if (waitHandle == null) return true;
            // Seconds are converted to milliseconds and truncated, so 2.5 becomes 2500, while the
            // default 0 only tests the current state.
            return waitHandle.WaitOne((int)(timeoutAsSecond * 1000));
        }

        public static void Set(string groupKey, string itemKey = "")
        {
            GetOrSet(ResetType.Set, groupKey, itemKey, 0);
        }

        public static void Clear(string groupKey, string itemKey = "")
        {
            GetOrSet(ResetType.Clear, groupKey, itemKey, 0);
        }
    }
}
