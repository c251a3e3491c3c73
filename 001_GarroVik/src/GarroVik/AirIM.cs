/*
 * Keeps one WebSocket connection to a push server for instant messages. Start stores the socket
 * and opens the connection, and on open an auth frame is sent. Once an AuthResponse arrives, a
 * heartbeat is sent at once and then every 240 seconds from a main-thread timer. Messages arriving
 * after auth become completed text TaskInfo objects, which are saved through the socket and passed
 * to MessageCallback. A close clears the connection and timer and schedules reConnect five seconds
 * later; SendMessage posts over HTTP instead, with up to three attempts.
 */
using System;
using System.Threading;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObjCRuntime;
using Serilog;
using WebSocket4Net;

namespace GarroVik
{
    public class AirIM : NSObject
    {
        /// <summary>
        /// Lazily created singleton guarded by _locker; Dispose clears it, so the next Instance
        /// call builds a new one.
        /// </summary>
        private static AirIM _instance;
        private static object _locker = new object();

        private NSTimer _tmrHeartBeat;
        private WebSocket _ws;
        /// <summary>
        /// Set on the first AuthResponse; nothing in this class resets it.
        /// </summary>
        private bool _hadAuth;
        /// <summary>
        /// Seconds to wait before retrying auth or reconnecting.
        /// </summary>
        private const double _delay = 5d;

        public AirSocket Socket;

        public AirIM()
        {
        }

        public event EventHandler MessageCallback;

        public static AirIM Instance
        {
            get
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new AirIM();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Unhooks Closed before closing, so an intended close does not trigger the automatic
        /// reconnect in ws_Closed.
        /// </summary>
        public new void Dispose()
        {
            if (_ws != null)
            {
                _ws.Closed -= ws_Closed;
                _ws.Close();
                _ws = null;
            }
            if (_tmrHeartBeat != null)
            {
                _tmrHeartBeat.Invalidate();
                _tmrHeartBeat = null;
            }
            _instance = null;
        }

        public void Start(AirSocket socket)
        {
            Socket = socket;
            createConnect();
        }

        /// <summary>
        /// Each call makes a new WebSocket and wires its handlers; no earlier instance is reused.
        /// </summary>
        private void createConnect()
        {
            _ws = new WebSocket("ws://203.0.113.10:8094/sub");
            _ws.Opened += ws_Opened;
            _ws.Closed += ws_Closed;
            _ws.MessageReceived += ws_MessageReceived;
            _ws.Open();
        }

        /// <summary>
        /// Exported so PerformSelector can call it by name after a delay.
        /// </summary>
        [Export("reConnect")]
        private void reConnect()
        {
            Log.Information("reConnect");
            createConnect();
        }

        private void ws_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            Log.Information("ws_MessageReceived: {0}", e.Message);

            // Frames that are not JSON objects leave operation as Unknow.
            var objJson = JsonConvert.DeserializeObject(e.Message) as JObject;
            var operation = AirIMOperation.Unknow;
            if (objJson != null)
            {
                operation = (AirIMOperation)objJson.GetValue<int>("op");
            }

            // The heartbeat and repeating timer start only on auth. The timer is created on the
            // main thread, because NSTimer schedules on the current run loop.
            if (operation == AirIMOperation.AuthResponse)
            {
                _hadAuth = true;
                heartBeat();
                BeginInvokeOnMainThread(() =>
                {
                    _tmrHeartBeat = NSTimer.CreateRepeatingScheduledTimer(240d, timer => heartBeat());
                });
            }

            // Any frame received before auth schedules another getAuth after the delay, so auth is
            // retried until it is accepted.
            if (!_hadAuth)
            {
                BeginInvokeOnMainThread(() =>
                {
                    PerformSelector(new Selector("getAuth"), null, _delay);
                });
            }

            if (_hadAuth && operation == AirIMOperation.Message && MessageCallback != null)
            {
                var body = objJson["body"] as JObject;

                var task = new TaskInfo();
                task.Pid = body.GetValue<long>("pid");
                task.Type = TaskTypeEnum.Text;
                task.Status = TaskStatusEnum.Completed;
                task.IsDownload = true;

                var transferFrom = (AirTransferFrom)body.GetValue<int>("msg_from");
                var devId = body.GetValue<string>("channel_id");
                AirDevice device = null;

                // msg_from picks the lookup: Transfer looks up the user's own device by
                // channel_id, while Friend searches the friend list.
                if (!Socket.Invalid())
                {
                    if (transferFrom == AirTransferFrom.Transfer)
                    {
                        task.TransferFrom = AirTransferFrom.Transfer;
                        device = Socket.User.GetDevice(devId);
                    }
                    else if (transferFrom == AirTransferFrom.Friend)
                    {
                        task.TransferFrom = AirTransferFrom.Friend;
                        device = Socket.Friends.Find(aa => aa.FriendID.Compare(devId));
                        // For a team account, an unknown sender is added as a new friend named
                        // after device_model and announced through FriendAddNew.
                        if (device == null && Socket.User.AccountType == AirAccountType.GarroVikTeam)
                        {
                            device = new AirFriend()
                            {
                                FriendID = devId,
                                NickName = body.GetValue<string>("device_model"),
                                IsValid = true,
                                IsRefuse = false
                            };
                            Socket.OnCallBack(AirMsgType.FriendAddNew, device);
                        }
                    }
                }

                // A message whose sender cannot be resolved is dropped without calling
                // MessageCallback.
                if (device != null)
                {
                    task.Device = device;
                    task.Body = body.GetValue<string>("msg");
                    if (Socket != null)
                    {
                        Socket.SaveGarroVikTeamMsg(task);
                    }
                    // The TaskInfo is passed as the sender argument, so handlers must cast sender
                    // to read it.
                    MessageCallback(task, EventArgs.Empty);
                }
            }
        }

        private void ws_Closed(object sender, EventArgs e)
        {
            Log.Information("ws_Closed");
            _ws = null;
            if (_tmrHeartBeat != null)
            {
                _tmrHeartBeat.Invalidate();
                _tmrHeartBeat = null;
            }
            // The retry is scheduled on the main thread, since a delayed PerformSelector needs a
            // run loop.
            BeginInvokeOnMainThread(() =>
            {
                PerformSelector(new Selector("reConnect"), null, _delay);
            });
        }

        private void ws_Opened(object sender, EventArgs e)
        {
            Log.Information("ws_Opened");
            getAuth();
        }

        [Export("getAuth")]
        private void getAuth()
        {
            // Skipped when there is no connection or no valid socket; the body is the account id
            // as an integer.
            if (_ws != null && !Socket.Invalid())
            {
                var objJson = new JObject();
                objJson.Add("ver", 1);
                objJson.Add("op", 7);
                objJson.Add("seq", 1);
                objJson.Add("body", Socket.User.AccountId.ToInt32());

                var strData = objJson.ToString(Formatting.Indented);
                _ws.Send(strData);
            }
        }

        private void heartBeat()
        {
            if (_ws != null)
            {
                var objJson = new JObject();
                objJson.Add("ver", 1);
                objJson.Add("op", 2);
                objJson.Add("seq", 2);

                var strData = objJson.ToString(Formatting.Indented);
                _ws.Send(strData);
            }
        }

        /// <summary>
        /// Posts to the push endpoint for uid with a timeout of 20 and accepts only a reply whose
        /// ret equals 1. Otherwise it waits 200 ms and retries, for at most three attempts, and
        /// returns false if all fail. It blocks the calling thread throughout.
        /// </summary>
        public bool SendMessage(string message, string uid)
        {
            var succeed = false;
            var retry = 0;
            var maxRetry = 3;
            do
            {
                var result = WebHelper.Share.PostData(string.Format("http://203.0.113.10:7172/1/push?uid={0}", uid), message, 20);
                if (result.Code == 0)
                {
                    var objJson = JsonConvert.DeserializeObject(result.ToString()) as JObject;
                    if (objJson != null && objJson.GetValue<int>("ret") == 1)
                    {
                        succeed = true;
                        break;
                    }
                }
                retry++;
                Thread.Sleep(200);
            } while (retry < maxRetry);
            return succeed;
        }
    }
}
