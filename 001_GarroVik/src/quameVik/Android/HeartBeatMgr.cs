/*
 * Keeps the push connection alive with a timer that posts a heartbeat, retries failed beats and
 * hands over to the socket's RestartRemoteListen when every retry fails.
 */
using System.Threading;
using WebSocket4Net;
using Newtonsoft.Json;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    /// <summary>
    /// 心跳服务
    /// </summary>
    public class HeartBeatMgr
    {
        AirPushConfig _config;
        AirSocket _socket;
        System.Timers.Timer _tmrHearbeat = new System.Timers.Timer();

        public HeartBeatMgr(AirPushConfig config, AirSocket socket)
        {
            _config = config;
            _socket = socket;
            // The timer fires 10 seconds before PingInterval; PingInterval 60 gives 50000 ms. A
            // PingInterval of 10 or less gives a non-positive interval, which System.Timers.Timer
            // rejects with ArgumentException.
            _tmrHearbeat.Interval = (_config.PingInterval - 10) * 1000;
            _tmrHearbeat.Elapsed += new System.Timers.ElapsedEventHandler(OnHeartBeat);
        }
        public void StartHeartBeat()
        {
            _tmrHearbeat.Start();
        }
        public void StopHeartBeat()
        {
            if (_tmrHearbeat != null)
            {
                _tmrHearbeat.Stop();
            }
        }
        public void OnHeartBeat(object sender, System.Timers.ElapsedEventArgs e)
        {
            // After a failed beat, up to PingFailTry more attempts are made, with a
            // PingFailTryInterval wait after each failure. A full failure therefore makes 1 +
            // PingFailTry calls.
            if (!SendHeartBeat())
            {
                //retry a number of times
                bool retryOk = false;
                for (int i = 0; i < _config.PingFailTry; i++)
                {
                    var ok = SendHeartBeat();
                    if (ok)
                    {
                        retryOk = true;
                        break;
                    }
                    //如果失败，延迟重试
                    CoreFoundation.Utility.WaitSeconds(_config.PingFailTryInterval);
                }
                if (!retryOk)
                {
                    _tmrHearbeat.Stop();
                    // The handler is detached because delegates to the same method and target
                    // compare equal. After this no further beats are posted before the restart.
                    _tmrHearbeat.Elapsed -= new System.Timers.ElapsedEventHandler(OnHeartBeat);
                    //重启推送连接
                    _socket.RestartRemoteListen();
                }
            }
        }

        #region Send

        private bool SendHeartBeat()
        {
            return _socket.PostHeartBeat(_config.PingTimeout);
        }

        #endregion
    }
}
