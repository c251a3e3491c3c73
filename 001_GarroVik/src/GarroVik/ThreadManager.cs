/*
 * Keeps a registry of named worker threads, reached through one lazily created shared instance, so
 * callers can start, find, check and abort threads by name. Add wraps the caller's delegate so
 * exceptions are logged, the entry removes itself when the work ends unless it was aborted, and an
 * optional after-action runs in every case; a name whose thread is still alive is reused rather
 * than started twice. Add, Remove and both AbortAll overloads lock the list, while GetItem,
 * IsAlive, Exists, Abort and AbortWithJoin search it without locking. Start only builds a wrapped
 * item and never registers it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// 线程管理器
    /// </summary>
    public class ThreadManager : NSObject
    {
        readonly List<ThreadItem> _lstThreads = new List<ThreadItem>();
        /// <summary>
        /// Every read advances the counter, so the first read returns 1 and the next 2; reading it
        /// just to inspect it consumes a number.
        /// </summary>
        public int ThreadIndex
        {
            get
            {
                _ThreadIndex++;
                return _ThreadIndex;
            }
        }
        private int _ThreadIndex;

        public static ThreadManager ShareInstance { get { return Shares; } }

        /// <summary>
        /// The outer null check skips locking once the instance exists; the inner check stops two
        /// threads that both saw null from each creating an instance.
        /// </summary>
        public static ThreadManager Shares
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new ThreadManager();
                        }
                    }
                }
                return _instance;
            }
        }

        static ThreadManager _instance = null;
        static readonly object _locker = new object();
        // Singleton.

        /// <summary>
        /// 开始线程,可以直接销毁
        /// </summary>
        /// <returns>线程对象</returns>
        /// <param name="name">线程名称</param>
        /// <param name="threadStart">委托</param>
        public ThreadItem Start(string name, ThreadStart threadStart, Action afterAction = null)
        {
            return Start(name, true, threadStart, afterAction);
        }
        /// <summary>
        /// The wrapper logs any exception under the thread name and runs afterAction in finally
        /// even when threadStart throws. The item is not added to the list, so GetItem, Abort and
        /// IsAlive cannot find it by name.
        /// </summary>
        public ThreadItem Start(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null)
        {
            ThreadStart thStart = new ThreadStart(() =>
            {
                try
                {
                    threadStart();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, name);
                }
                finally
                {
                    afterAction?.Invoke();
                }
            }
            );

            ThreadItem th = new ThreadItem(name, canAbort, thStart);

            return th;
        }

        List<ThreadItem> threads
        {
            get { return _lstThreads; }
        }

        public ThreadItem GetItem(string name)
        {
            // Returns the first entry whose name matches through Compare, or null.
            return threads.Find(a => a != null && a.Name.Compare(name));
        }

        /// <summary>
        /// 添加一个线程
        /// </summary>
        /// <param name="name">线程名</param>
        /// <param name="threadStart">线程运行的委托</param>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null)
        {
            ThreadItem thd = null;
            // The lock covers the whole find, remove and add sequence so two callers adding the
            // same name cannot both start a thread; Monitor locks are reentrant, so the Remove
            // call inside still works.
            lock (_lstThreads)
            {
                try
                {
                    thd = threads.Find(a => a != null && a.Name.Compare(name));
                    // A live thread of the same name is returned unchanged, and the new delegate
                    // and afterAction are never run.
                    if (thd != null && thd.IsAlive)
                    {
                        return thd;
                    }

                    // Clears a finished entry of this name so the list holds at most one item per
                    // name after the add.
                    Remove(name);

                    ThreadStart thStart = new ThreadStart(() =>
                    {
                        try
                        {
                            threadStart();
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, name);
                        }
                        finally
                        {
                            // thd is captured by the closure and by then refers to the item
                            // created below. An aborted item is not removed here; Abort and
                            // AbortAll remove it by name themselves.
                            if (thd != null && !thd.IsAbort)
                            {
                                Remove(name);
                            }

                            afterAction?.Invoke();
                        }
                    }
                    );
                    // The item is registered before Start so that a thread that ends at once still
                    // finds its own entry to remove.
                    thd = new ThreadItem(name, canAbort, thStart, false);

                    if (thd != null)
                    {
                        threads.Add(thd);

                        thd.Start();
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "ThreadManager.Add(name,canAbort,threadStart)");
                }
            } 

            return thd;
        }
        /// <summary>
        /// 添加一个线程
        /// </summary>
        /// <param name="name">线程名</param>
        /// <param name="threadStart">线程运行的委托</param>
        public ThreadItem Add(string name, ThreadStart threadStart, Action afterAction = null)
        {
            return Add(name, true, threadStart, afterAction);
        }

        /// <summary>
        /// 添加一个线程，先移除名称相同的线程
        /// </summary>
        /// <param name="name">线程名</param>
        /// <param name="threadStart">线程运行的委托</param>
        public ThreadItem Add(string name, ThreadStart threadStart, bool replace)
        {
            return Add(name, true, threadStart, replace);
        }
        /// <summary>
        /// With replace, an existing entry is aborted if alive and removed, so the Add call below
        /// starts a fresh thread; without it, Add returns a still-live thread of that name. No
        /// afterAction is passed on.
        /// </summary>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, bool replace)
        {
            ThreadItem th = null;
            try
            {
                th = threads.Find(a => a != null && a.Name.Compare(name));
                if (th != null && replace)
                {
                    if (th.IsAlive) th.Abort();
                    Remove(name);
                }
                th = Add(name, canAbort, threadStart);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadManager.Add");
            }

            return th;
        }

        /// <summary>
        /// 强制结束一个线程
        /// </summary>
        /// <param name="name">线程名</param>
        public void Abort(string name, string fromModule = "")
        {
            try
            {
                Log.Debug("---> ThreadManager.Abort: {0},from: {1}", name, fromModule);
                ThreadItem th = _lstThreads.Find(a=>a!=null && a.Name.Compare(name));
                // Only a live, not yet aborted thread is aborted, and CanAbort is not checked. The
                // finally block removes the entry even when nothing was found or Abort threw.
                if (th != null && th.IsAlive && !th.IsAbort)
                {
                    th.Abort();
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, $"ThreadManager.Abort:{name}");
            }
            finally
            {
                Remove(name);
            }
        }
        /// <summary>
        /// 强制结束一个线程
        /// </summary>
        /// <param name="name">线程名</param>
        public void AbortWithJoin(string name)
        {
            try
            {
                ThreadItem th = _lstThreads.Find(a => a != null && a.Name.Compare(name));
                // Unlike Abort, the entry is removed only when found, and neither IsAbort nor
                // CanAbort is checked.
                if (th != null)
                {
                    if (th.IsAlive)
                    {
                        th.AbortWithJoin();
                    }

                    Remove(name);
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, $"ThreadManager.Abort:{name}");
            }
        }

        /// <summary>
        /// 强制结束名称开头相同的所有线程
        /// </summary>
        /// <param name="startWith">线程名开头</param>
        public void AbortAll(string startWith)
        {
            try
            {
                lock (_lstThreads)
                {
                    foreach (ThreadItem th in threads.ToArray())
                    {
                        // The prefix match ignores case, so "upload" matches "Upload1". Only
                        // CanAbort threads are aborted, yet the RemoveAll below drops every
                        // matching entry, so a non-abortable thread keeps running but can no
                        // longer be found by name.
                        if (th != null && th.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase) && th.CanAbort && th.IsAlive)
                        {
                            th.Abort();
                        }
                    }

                    threads.RemoveAll(a=> a != null && a.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, $"ThreadManager.AbortAll:{startWith}");
            }
        }

        public bool IsAlive(string name)
        {
            bool found = false;

            try
            {
                ThreadItem th = threads.Find(a => a != null && a.Name.Compare(name));
                if (th != null && th.IsAlive)
                {
                    found = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadManager.IsAlive");
            }

            return found;
        }
        /// <summary>
        /// 结束全部可中止的后台线程
        /// </summary>
        public void AbortAll()
        {
            try
            {
                // The count is read before taking the lock only as a quick exit when the list is
                // empty.
                if (threads.Count > 0)
                {

                    lock (_lstThreads)
                    {
                        // 强制结果所有后台线程
                        foreach (ThreadItem th in threads.ToArray())
                        {
                            if (th != null && th.CanAbort && th.IsAlive)
                            {
                                th.Abort();
                            }
                        }

                        // Clear also drops non-abortable threads that are still running; they keep
                        // running but no longer appear in any name lookup.
                        threads.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "ThreadManager.AbortAll");
            }
        }

        public bool Exists(string name)
        {
            bool found = false;

            try
            {
                // True for any registered entry, including one whose thread has already finished,
                // unlike IsAlive.
                found = threads.Exists(a => a != null && a.Name.Compare(name));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadManager.Exists");
            }

            return found;
        }

        /// <summary>
        /// Removes every entry with a matching name. Add and the thread wrapper call this while
        /// they may already hold the lock, which works because the lock is reentrant.
        /// </summary>
        void Remove(string name)
        {
            try
            {
                lock (_lstThreads)
                {
                    threads.RemoveAll(a => a != null && a.Name.Compare(name));
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, $"ThreadManager.Remove:{name}");
            }
        }
    }
}
