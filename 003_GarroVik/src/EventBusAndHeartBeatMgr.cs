/*
 * Provides an in-process event bus that delivers posted objects to registered listeners by
 * reflection, and a heartbeat manager that pings over a socket on a one-shot timer. Listeners
 * expose public instance methods named OnEvent with one parameter, and Post calls the ones whose
 * parameter type exactly matches the event's runtime type, synchronously on the posting thread.
 * The heartbeat manager keeps the config and socket passed to StartHeartBeat. Each timer tick
 * sends a ping, retries on failure and then either re-arms the timer or stops it and asks the
 * socket to restart its push listening.
 */
using System;
using System.Collections.Generic;using System.Linq;using System.Reflection;using System.Text;
using System.Timers;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    public class EventBus
    {
        private static EventBus _instance;
        private static object _syncRoot;
        private readonly List<ListenerEntry> _listeners;
        public const string EventName = "OnEvent";
        /// <summary>
        /// Double-checked lazy creation; _syncRoot is set by the static constructor before any use.
        /// </summary>
        public static EventBus Shares
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new EventBus();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Listeners are compared by reference, so registering the same object twice keeps one
        /// entry. Like every member here, this uses the shared instance's list even when called on
        /// another instance made through the public constructor.
        /// </summary>
        public void Register(object listener)
        {
            lock (Shares._listeners)
            {
                if (!Shares._listeners.Any((ListenerEntry l) => l.Target == listener))
                {
                    Shares._listeners.Add(new ListenerEntry(listener));
                }
            }
        }


        public void Unregister(object listener)
        {
            lock (Shares._listeners)
            {
                Shares._listeners.RemoveAll(entry => entry.Target == listener);
            }
        }

        public void Post(object e)
        {
            // An exception from any handler is logged and the remaining handlers for this post
            // still run.
            try
            {
                lock (Shares._listeners)
                {
                    // Handlers run while the lock is held, and Monitor locks are reentrant, so a
                    // handler that calls Register or Unregister changes the list mid-post;
                    // iterating a copy avoids an InvalidOperationException from the foreach.
                    var listenersSnapshot = Shares._listeners.ToArray();
                    foreach (var item in listenersSnapshot)
                    {
                        MethodInfo[] methods = item.Methods.ToArray();
                        foreach (var method in methods)
                        {
                            // Exact type equality: an event of a subclass does not reach an
                            // OnEvent that takes its base type. A null event throws here and lands
                            // in the outer catch.
                            if (method.GetParameters()[0].ParameterType == e.GetType())
                            {
                                try
                                {
                                    Shares.Invoke(item, method, e);
                                }
                                catch (Exception handlerEx)
                                {
                                    // Exceptions thrown inside a handler arrive wrapped in
                                    // TargetInvocationException by MethodInfo.Invoke.
                                    Log.Warning(handlerEx, "eventbus post error", new object[0]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "eventbus post error", new object[0]);
            }
        }

        /// <summary>
        /// The delegate runs at once, so the handler completes before Post moves on.
        /// </summary>
        private void Invoke(ListenerEntry entry, MethodInfo method, object e)
        {
            Action action = delegate
            {
                method.Invoke(entry.Target, new object[]
                {
                    e
                });
            };
            action();
        }

        public EventBus()
        {
            _listeners = new List<ListenerEntry>();
        }

        static EventBus()
        {
            _instance = null;
            _syncRoot = new object();
        }


        class ListenerEntry
        {
            public readonly object Target;
            public readonly List<System.Reflection.MethodInfo> Methods;
            public ListenerEntry(object target)
            {
                Target = target;
                try
                {
                    // Matches the same name as EventName. The method list is fixed at
                    // registration, so methods are found only on the target's runtime type at that
                    // moment.
                    Methods = (from m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public) where m.Name == "OnEvent" && m.GetParameters().Length == 1 select m).ToList<MethodInfo>();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "EventBus error", new object[0]);
                }
            }
        }
    }

    public class HeartBeatMgr
    {

        private static HeartBeatMgr _instance;
        private System.Timers.Timer _timer;
        private AirPushConfig _config;
        private AirSocket _socket;
        private bool _hasStarted;
        private static object _syncRoot;
        private readonly object _timerLock = new object();
        public static HeartBeatMgr Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new HeartBeatMgr();
                        }
                    }
                }
                return _instance;
            }
        }

        private HeartBeatMgr()
        {
        }

        public bool HasStarted
        {
            get
            {
                return _hasStarted;
            }
            set
            {
                _hasStarted = value;
            }
        }

        /// <summary>
        /// A second call while a timer exists is ignored, including its new config and socket.
        /// </summary>
        public void StartHeartBeat(AirPushConfig config, AirSocket socket)
        {
            if (_timer == null)
            {
                _hasStarted = true;
                _config = config;
                _socket = socket;
                // The timer fires 5 seconds before the ping deadline: PingInterval 60 and
                // PingTimeout 20 give 35 s. PingInterval 20 with PingTimeout 20 gives -5, so
                // PingInterval on the caller's config becomes 300, giving 275 s. A non-positive
                // Interval makes Timer throw ArgumentException, so this fallback helps only while
                // PingTimeout is below 295.
                if (_config.PingInterval - _config.PingTimeout - 5 <= 0)
                {
                    _config.PingInterval = 300;
                }
                _timer = new System.Timers.Timer
                {
                    Interval = (_config.PingInterval - _config.PingTimeout - 5) * 1000,
                    AutoReset = false
                };
                _timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
                _timer.Start();
            }
        }

        /// <summary>
        /// Clearing _timer lets StartHeartBeat build a fresh timer later, and stale tick handlers
        /// see the change through their sender check.
        /// </summary>
        public void StopHeartBeat()
        {
            lock (_timerLock)
            {
                _hasStarted = false;
                if (_timer != null)
                {
                    _timer.Elapsed -= new ElapsedEventHandler(OnTimerElapsed);
                    _timer.Stop();
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs args)
        {
            if (!SendHeartBeat(0))
            {
                bool retrySucceeded = false;
                // With PingFailTry 3 the attempts are numbered 0 to 3, with a wait after each
                // failed retry, including the last. With zero or less, one failure goes straight
                // to the restart.
                for (int i = 0; i < _config.PingFailTry; i++)
                {
                    if (SendHeartBeat(i + 1))
                    {
                        retrySucceeded = true;
                        break;
                    }
                    Utility.WaitSeconds(_config.PingFailTryInterval);
                }
                if (!retrySucceeded)
                {
                    lock (_timerLock)
                    {
                        // A tick from a timer already stopped or replaced must not stop the
                        // current one or restart the socket.
                        if (!ReferenceEquals(_timer, sender))
                        {
                            return;
                        }
                        // StopHeartBeat takes the same lock again, which is allowed because
                        // Monitor locks are reentrant.
                        StopHeartBeat();
                    }
                    // Called outside the lock so socket work does not block StopHeartBeat callers.
                    _socket.RestartPushListen(false, "ping fail error");
                    return;
                }
            }
            // Re-arm only if this timer is still the current one, so a heartbeat stopped during
            // the tick stays stopped.
            lock (_timerLock)
            {
                if (ReferenceEquals(_timer, sender))
                {
                    _timer.Start();
                }
            }
        }

        private bool SendHeartBeat(int attempt)
        {
            return _socket.PostHeartBeat(_config.PingTimeout, attempt);
        }

        static HeartBeatMgr()
        {
            _syncRoot = new object();
        }
    }

}
