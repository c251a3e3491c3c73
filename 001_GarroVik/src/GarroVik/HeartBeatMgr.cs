/*
 * Runs one shared heartbeat loop over a push socket. StartHeartBeat stores the config and socket
 * and arms a one-shot timer. Each tick sends a heartbeat, retries on failure and re-arms the
 * timer. If every try fails, the loop stops itself and asks the socket to restart push listening.
 * StopHeartBeat disposes the timer and clears it, and a null timer is what lets StartHeartBeat
 * take effect again.
 */
using SeldeVia;

namespace GarroVik
{
    public class HeartBeatMgr
    {
        private static HeartBeatMgr _instance;

        private static object _locker = new object();

        public static HeartBeatMgr Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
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

        private System.Timers.Timer _tmrHearbeat;

        private AirPushConfig _config;

        private AirSocket _socket;

        private bool _hasStarted = false;

        private HeartBeatMgr()
        {
        }

        public bool HasStarted
        {
            get { return _hasStarted; }
            set { _hasStarted = value; }
        }

        public void StartHeartBeat(AirPushConfig config, AirSocket socket)
        {
            if (_tmrHearbeat == null)
            {
                _hasStarted = true;

                _config = config;
                _socket = socket;

                // Values are seconds, and the timer fires 5 seconds plus PingTimeout before
                // PingInterval: 60 and 10 give (60-10-5)*1000 = 45000 ms. A gap of zero or less
                // falls back to a 300-second PingInterval.
                if (_config.PingInterval - _config.PingTimeout - 5 <= 0)
                {
                    _config.PingInterval = 5 * 60;
                }

                // With AutoReset off, each Start gives a single tick, and the next tick is only
                // armed once onHeartBeat finishes its retries.
                _tmrHearbeat = new System.Timers.Timer
                {
                    Interval = (_config.PingInterval - _config.PingTimeout - 5) * 1000,
                    AutoReset = false
                };
                _tmrHearbeat.Elapsed += onHeartBeat;
                _tmrHearbeat.Start();
            }
        }

        public void StopHeartBeat()
        {
            _hasStarted = false;

            if (_tmrHearbeat != null)
            {
                _tmrHearbeat.Elapsed -= onHeartBeat;

                _tmrHearbeat.Stop();
                _tmrHearbeat.Dispose();
                _tmrHearbeat = null;
            }
        }

        private void onHeartBeat(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Try 0 is the normal beat. Retries pass counts 1 to PingFailTry and call
            // Utility.WaitSeconds with PingFailTryInterval after each failed retry.
            if (!sendHeartBeat(0))
            {
                bool ret = false;

                // more retrying
                for (int i = 0; i < _config.PingFailTry; i++)
                {
                    if(sendHeartBeat(i + 1))
                    {
                        ret = true;
                        break;
                    }

                    Utility.WaitSeconds(_config.PingFailTryInterval);
                }

                // restart connections
                if (!ret)
                {
                    StopHeartBeat();

                    _socket.RestartPushListen(false, "HeartBeatMgr.onHeartBeat");
                }
            }

            // After StopHeartBeat the field is null, so a failed round does not re-arm the timer.
            _tmrHearbeat?.Start();
        }

        private bool sendHeartBeat(int tryCount)
        {
            return _socket.PostHeartBeat(_config.PingTimeout, tryCount);
        }
    }
}
