using System;
using System.Collections.Generic;
using System.Threading;
using GarroVik;

namespace GarroVik
{
    /// <summary>
    /// Thread item.
    /// </summary>
    public class ThreadItem
    {
        /// <summary>
        /// The thread.
        /// </summary>
        private Thread _thread = null;

        /// <summary>
        /// The name.
        /// </summary>
        private string _name = string.Empty;

        /// <summary>
        /// The can abort flag.
        /// </summary>
        private bool _canAbort = true;

        /// <summary>
        /// The is abort flag.
        /// </summary>
        private bool _isAbort = false;


        /// <summary>
        /// Gets or sets the thread.
        /// </summary>
        /// <value>The thread.</value>
        public Thread Thread
        {
            get { return _thread; }
            set { _thread = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can abort.
        /// </summary>
        /// <value><c>true</c> if this instance can abort; otherwise, <c>false</c>.</value>
        public bool CanAbort
        {
            get { return _canAbort; }
            set { _canAbort = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is abort.
        /// </summary>
        /// <value><c>true</c> if this instance is abort; otherwise, <c>false</c>.</value>
        public bool IsAbort
        {
            get { return _isAbort; }
            set { _isAbort = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.ThreadItem"/> class.
        /// </summary>
        /// <param name="threadStart">Thread start.</param>
        public ThreadItem(ThreadStart threadStart) : this("", true, threadStart)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.ThreadItem"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="threadStart">Thread start.</param>
        public ThreadItem(string name, ThreadStart threadStart) : this(name, true, threadStart)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.ThreadItem"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="canAbort">If set to <c>true</c> can abort.</param>
        /// <param name="threadStart">Thread start.</param>
        public ThreadItem(string name, bool canAbort, ThreadStart threadStart) : this(name, canAbort, threadStart, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.ThreadItem"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="canAbort">If set to <c>true</c> can abort.</param>
        /// <param name="threadStart">Thread start.</param>
        /// <param name="start">Start.</param>
        public ThreadItem(string name, bool canAbort, ThreadStart threadStart, bool start)
        {
            // Failures while building or starting the thread are logged and not rethrown. The item
            // can then exist with a Thread that was never started, or with a null Thread if
            // construction failed.
            try
            {
                Name = name;
                CanAbort = canAbort;
                // Each worker gets a 2 MB stack and runs as a background thread, so it never keeps
                // the process alive at exit. The runtime thread name appends a number from
                // ThreadManager.Shares.ThreadIndex, e.g. "sync(3)". Name keeps the bare name,
                // which is the one lookups match against.
                Thread = new Thread(threadStart, 1024 * 1024 * 2) { Name = string.Format("{0}({1})", name, ThreadManager.Shares.ThreadIndex), IsBackground = true };
                // Passing start = false lets the caller register the item before the thread runs.
                // ThreadManager.Add relies on this so that a short worker cannot finish and remove
                // itself before it has been added.
                if (start)
                {
                    Thread.Start();
                }
            }
            catch (ThreadAbortException) {
            }
            catch (Exception err)
            {
                Log.Warning(err, "new ThreadItem");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is alive.
        /// </summary>
        /// <value><c>true</c> if this instance is alive; otherwise, <c>false</c>.</value>
        public bool IsAlive
        {
            get
            {
                return Thread.IsALiveExt();
            }
        }

        /// <summary>
        /// Abort this instance.
        /// </summary>
        public void Abort()
        {
            try
            {
                // IsAbort is set before the abort request so the worker's finally block in
                // ThreadManager.Add can see it. With the flag set, that block leaves the list
                // entry for the caller to remove.
                IsAbort = true;
                Thread.AbortExt();
            }
            catch (ThreadAbortException) {
            }
            catch (Exception err)
            {
                Log.Warning(err, "Abort");
            }
        }

        /// <summary>
        /// Aborts the with join.
        /// </summary>
        public void AbortWithJoin()
        {
            // Unlike Abort, this has no try/catch, so any exception from AbortWithJoinExt reaches
            // the caller.
            IsAbort = true;
            Thread.AbortWithJoinExt();
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        public void Start()
        {
            try
            {
                // Thread can be null when the constructor's thread creation threw. Starting an
                // item that is already running throws, and that exception is logged here.
                if (Thread != null)
                {
                    Thread.Start();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Warning(err, "Start");
            }
        }
    }

    /// <summary>
    /// Thread manager.
    /// </summary>
    public class ThreadManager : Foundation.NSObject
    {
        /// <summary>
        /// The _threads.
        /// </summary>
        readonly List<ThreadItem> _threads = new List<ThreadItem>();

        /// <summary>
        /// The s hares.
        /// </summary>
        private static ThreadManager s_Hares = null;

        /// <summary>
        /// The lock object.
        /// </summary>
        static readonly object _lockObject = new object();

        /// <summary>
        /// The index of the thread.
        /// </summary>
        int _threadIndex = 0;

        /// <summary>
        /// The thread index.
        /// </summary>
        public int ThreadIndex
        {
            get
            {
                // The counter only grows, by one on every read, so even reading it from a debugger
                // uses up a number. It is not interlocked, so two threads constructing items at
                // once can get the same suffix.
                _threadIndex ++;
                return _threadIndex;
            }
        }

        /// <summary>
        /// Gets the share.
        /// </summary>
        /// <value>The share.</value>
        public static ThreadManager Shares
        {
            get
            {
                // This is double-checked creation. The outer test skips the lock once the instance
                // exists, and the inner test keeps two racing callers from each creating one.
                if (s_Hares == null)
                {
                    lock (_lockObject)
                    {
                        if (s_Hares == null)
                        {
                            s_Hares = new ThreadManager();
                        }
                    }
                }
                return s_Hares;
            }
        }

        /// <summary>
        /// Start the specified name, threadStart and afterAction.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="threadStart">Thread start.</param>
        /// <param name="afterAction">After action.</param>
        public ThreadItem Start(string name, ThreadStart threadStart, Action afterAction = null)
        {
            return Start(name, true, threadStart, afterAction);
        }

        /// <summary>
        /// Start the specified name, canAbort, threadStart and afterAction.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="canAbort">If set to <c>true</c> can abort.</param>
        /// <param name="threadStart">Thread start.</param>
        /// <param name="afterAction">After action.</param>
        public ThreadItem Start(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null)
        {
            // Start does not add the item to the managed list, so GetItem, Exists, Abort(name) and
            // AbortAll never see threads started this way. The wrapper swallows abort exceptions,
            // logs any other failure under the thread's name, and always runs afterAction.
            return new ThreadItem(name, canAbort, new ThreadStart(() =>
                {
                    try
                    {
                        threadStart();
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception err)
                    {
                        Log.Warning(err, name);
                    }
                    finally
                    {
                        if (afterAction != null)
                        {
                            afterAction();
                        }
                    }
                }));
        }

        /// <summary>
        /// Gets the threads.
        /// </summary>
        /// <value>The threads.</value>
        private List<ThreadItem> Threads
        {
            get { return _threads; }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="name">Name.</param>
        public ThreadItem GetItem(string name)
        {
            // Lookups take the first item whose Name matches through the Compare extension, and
            // they do not take the list lock.
            return Threads.Find(a => a != null && a.Name.Compare(name));
        }

        /// <summary>
        /// Add the specified name, canAbort, threadStart and afterAction.
        /// </summary>
        /// <returns>The add.</returns>
        /// <param name="name">Name.</param>
        /// <param name="canAbort">If set to <c>true</c> can abort.</param>
        /// <param name="threadStart">Thread start.</param>
        /// <param name="afterAction">After action.</param>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null)
        {
            ThreadItem thd = null;
            // The lock covers the find, the removal of a dead entry, the add and the start as one
            // step. Two callers using the same name therefore cannot both add a thread. Remove
            // takes the same lock again, which is allowed because Monitor locks are re-entrant.
            lock (_threads)
            {
                try
                {
                    thd = Threads.Find(a => a != null && a.Name.Compare(name));
                    if (thd != null)
                    {
                        // A live thread with the same name is returned as it is, so the new
                        // threadStart and afterAction are dropped. A dead entry is removed and
                        // replaced.
                        if (thd.IsAlive)
                        {
                            return thd;
                        }
                        else
                        {
                            Remove(name);
                        }
                    }

                    thd = new ThreadItem(name, canAbort, new ThreadStart(() =>
                        {
                            try
                            {
                                threadStart();
                            }
                            catch (ThreadAbortException)
                            {
                            }
                            catch (Exception err)
                            {
                                Log.Warning(err, name);
                            }
                            finally
                            {
                                // A worker that ends normally or by error removes its own entry.
                                // An aborted one skips this so Abort/AbortWithJoin/AbortAll can
                                // remove it. thd is read through the closure, and by the time the
                                // thread runs it holds the new item.
                                if (thd != null && !thd.IsAbort)
                                {
                                    Remove(name);
                                }
                                if (afterAction != null)
                                {
                                    afterAction();
                                }
                            }
                        }), false);
                    if (thd != null)
                    {
                        // The item is added to the list before Start runs. If the order were
                        // reversed, a worker that finished at once could run Remove before the Add
                        // and leave a dead entry in the list.
                        Threads.Add(thd);
                        thd.Start();
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception err)
                {
                    Log.Warning(err, "Add");
                }
            }
            return thd;
        }

        /// <summary>
        /// Add the specified name, threadStart and afterAction.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="threadStart">Thread start.</param>
        /// <param name="afterAction">After action.</param>
        public ThreadItem Add(string name, ThreadStart threadStart, Action afterAction = null)
        {
            return Add(name, true, threadStart, afterAction);
        }

        /// <summary>
        /// Add the specified name, threadStart and replace.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="threadStart">Thread start.</param>
        /// <param name="replace">If set to <c>true</c> replace.</param>
        public ThreadItem Add(string name, ThreadStart threadStart, bool replace)
        {
            return Add(name, true, threadStart, replace);
        }

        /// <summary>
        /// Add the specified name, canAbort, threadStart and replace.
        /// </summary>
        /// <returns>The add.</returns>
        /// <param name="name">Name.</param>
        /// <param name="canAbort">If set to <c>true</c> can abort.</param>
        /// <param name="threadStart">Thread start.</param>
        /// <param name="replace">If set to <c>true</c> replace.</param>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, bool replace)
        {
            ThreadItem thd = null;
            try
            {
                thd = Threads.Find(a => a != null && a.Name.Compare(name));
                // With replace set, a live thread with this name is aborted and removed, so the
                // Add below always creates a new one. Without replace, the Add below returns the
                // existing live thread. This step runs outside the list lock, so another caller
                // can add the same name in between.
                if ((thd != null) && replace)
                {
                    if (thd.IsAlive)
                    {
                        thd.Abort();
                    }
                    Remove(name);
                }

                thd = Add(name, canAbort, threadStart);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Warning(err, "Add");
            }
            return thd;
        }

        /// <summary>
        /// Abort the specified name and fromModule.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="fromModule">From module.</param>
        public void Abort(string name, string fromModule = "")
        {
            try
            {
                Log.Debug("开始关闭线程", name, fromModule);
                ThreadItem thd = _threads.Find(a => a != null && a.Name.Compare(name));
                // The IsAbort check stops a second abort request on a thread that is already being
                // stopped. Whatever the outcome, the finally block still removes the name.
                if ((thd != null) && thd.IsAlive && !thd.IsAbort)
                {
                    thd.Abort();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Debug(err, string.Format("{0}:  线程已关闭", name));
            }
            finally
            {
                Remove(name);
            }
        }

        /// <summary>
        /// Aborts the with join.
        /// </summary>
        /// <param name="name">Name.</param>
        public void AbortWithJoin(string name)
        {
            try
            {
                ThreadItem thd = _threads.Find(a => a != null && a.Name.Compare(name));
                if (thd != null)
                {
                    if (thd.IsAlive)
                    {
                        // This calls ThreadItem.AbortWithJoin, so it waits for the thread to end
                        // before removing it.
                        thd.AbortWithJoin();
                    }
                    Remove(name);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Debug(err,string.Format("{0}:  线程已关闭", name));
            }
        }

        /// <summary>
        /// Aborts all.
        /// </summary>
        /// <param name="startWith">Start with.</param>
        public void AbortAll(string startWith)
        {
            try
            {
                lock (_threads)
                {
                    // The loop walks a copy because the list is changed afterwards. Prefix
                    // matching ignores case, e.g. "sms" matches "SMS.Sync".
                    foreach (ThreadItem thd in Threads.ToArray())
                    {
                        if ((thd != null) && thd.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase))
                        {
                            if (thd.CanAbort)
                            {
                                if (thd.IsAlive)
                                {
                                    thd.Abort();
                                }
                            }
                        }
                    }
                    // Items with CanAbort false are removed from the list too, even though they
                    // are left running.
                    Threads.RemoveAll(a => a != null && a.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Debug(err, string.Format("{0}:  线程已全部关闭", startWith));
            }
        }

        /// <summary>
        /// Determines whether this instance is alive the specified name.
        /// </summary>
        /// <returns><c>true</c> if this instance is alive the specified name; otherwise, <c>false</c>.</returns>
        /// <param name="name">Name.</param>
        public bool IsAlive(string name)
        {
            bool alive = false;
            try
            {
                ThreadItem thd = Threads.Find(a => a != null && a.Name.Compare(name));

                if (thd != null && thd.IsAlive)
                {
                    alive = true;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Warning(err, "IsAlive");
            }

            return alive;
        }

        /// <summary>
        /// Aborts all.
        /// </summary>
        public void AbortAll()
        {
            try
            {
                // This count is read outside the lock. An item added between the check and the
                // lock is still cleared, because the loop runs on a copy made under the lock.
                if (Threads.Count > 0)
                {
                    lock (_threads)
                    {
                        foreach (ThreadItem thd in Threads.ToArray())
                        {
                            if ((thd != null) && thd.CanAbort)
                            {
                                if (thd.IsAlive)
                                {
                                    thd.Abort();
                                }
                            }
                        }
                        // All entries are dropped, including live threads that CanAbort kept from
                        // being aborted. The manager no longer tracks those threads.
                        Threads.Clear();
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Debug(err, "线程已全部关闭");
            }
        }

        /// <summary>
        /// Exists the specified name.
        /// </summary>
        /// <returns>The exists.</returns>
        /// <param name="name">Name.</param>
        public bool Exists(string name)
        {
            bool exi = false;
            try
            {
                exi = Threads.Exists(a => a != null && a.Name.Compare(name));
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Warning(err, "Exits");
            }

            return exi;
        }

        /// <summary>
        /// Remove the threads with the specified name.
        /// </summary>
        /// <param name="name">Name.</param>
        private void Remove(string name)
        {
            try
            {
                lock (_threads)
                {
                    // Every entry with a matching name is removed, not only the first one.
                    Threads.RemoveAll(c => c != null && c.Name.Compare(name));
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                Log.Debug(err, string.Format("{0}: 线程已被移除", name));
            }
        }
    }
}
