/*
 * Runs a TCP server on a background thread that listens on port 30001 at the address from
 * Common.GetIPAddress. Each accepted connection becomes a TaskSocket with a new TaskInfo and is
 * handed to the transfer manager, which starts it. Instances returns one shared server: the user
 * passed on the first call is kept, and later ones are ignored. Start launches the loop only when
 * no thread exists or the previous one has stopped. Stop closes the listener, which makes the
 * blocking accept throw and ends the loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using quameVik.CoreFoundation;
using GarroVik;

namespace quameVik.Android
{
	public class AirFileServer
	{
        /// <summary>
        /// Same value as the port ListeningLoop binds.
        /// </summary>
        public static string FILE_SERVER_PORT {
            get {
                return "30001";
            }
        }
		
		
        private Thread mListeningThread;
		private static AirFileServer mServer;

        private AirUser mUser;
        private TcpListener mTcpServer;

        private AirFileServer(AirUser user)
        {
            mUser = user;
        }

        public static AirFileServer Instances(AirUser user)
		{
            if (mServer == null)
            {
                mServer = new AirFileServer(user);
            }
            return mServer;
        }

        public void Start()
        {
            try
            {
                // Stopped is a flag in ThreadState, so it is tested with a bit mask.
                if (mListeningThread == null || (mListeningThread.ThreadState & System.Threading.ThreadState.Stopped) != 0)
                {
                    Common.Log("File server stated");
                    if (mListeningThread != null)
                    {
                        Common.Log("ThreadState = " + mListeningThread.ThreadState.ToString());
                    }
                    mListeningThread = new Thread(new ThreadStart(ListeningLoop));
                    mListeningThread.IsBackground = true;
                    mListeningThread.Start();
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "AirFileServer.Start");
            }
        }

		public void Stop()
		{
            if (mTcpServer != null)
				mTcpServer.Stop();
		}

		private void killPort()
		{
			try
			{
				var scriptFile = tbCommon.GetResourceFile("Script", "killport.sh");
				// Runs the bundled script with /bin/sh only when the file exists, waits for it to
				// exit, then waits one more second before the loop binds the port. Failures are
				// logged, and binding goes ahead anyway.
				if (File.Exists(scriptFile))
				{
					var p = new Process();
					p.StartInfo.FileName = "/bin/sh";
					p.StartInfo.Arguments = scriptFile;
					p.Start();
					p.WaitForExit(); 
					Utility.WaitSeconds(1);
				}
			}
			catch(Exception ex)
			{
				Common.Log(ex.ToString(), "AirFileServer.killPort");
			}
		}

        /// <summary>
        /// 监听连接请求
        /// </summary>
        public void ListeningLoop()
        {
            try
            {
                Common.Log(string.Format("{0}:{1}", "login log: StartFileServer", DateTimeHelper.ToUnixEpoch(DateTime.Now) ));
                killPort();
                int port = 30001;
                // get IP address
                string strIp = Common.GetIPAddress();
                Common.Log("AirFileServer.ListeningLoop.strIp=" + strIp);
                // Without a usable local address, the thread ends without listening, and a later
                // Start can launch it again.
                if (string.IsNullOrEmpty(strIp))
                {
                    return;
                }
                IPAddress ipAddr = null;
                if (!IPAddress.TryParse(strIp, out ipAddr))
                {
                    return;
                }
                mTcpServer = new TcpListener(ipAddr, port);
                mTcpServer.Start();

                Common.Log(string.Format("{0}:{1}", "login log: EndStartFileServer", DateTimeHelper.ToUnixEpoch(DateTime.Now)));
                while (true)
                {
                    Common.Log(string.Format("Waiting for a connection: {0}", strIp));
                    Socket tcpSocket = mTcpServer.AcceptSocket();
                    // Each connection gets 30720-byte buffers and 5-second send and receive
                    // timeouts.
                    tcpSocket.SendBufferSize = 30720;
                    tcpSocket.ReceiveBufferSize = 30720;
                    tcpSocket.ReceiveTimeout = 5000;
                    tcpSocket.SendTimeout = 5000;
                    Common.Log("Connected!");

                    TaskSocket ts = new TaskSocket(new TaskInfo(), tcpSocket);
                    TransferTaskManager.GetInstance().Add(ts);
                }
            }
            catch (SocketException ex)
            {
                // A socket error ends the loop, including the one raised when Stop closes the
                // listener. The finally block stops the listener either way.
                Common.LogException(ex.Message, string.Empty);
            }
            finally
            {
                if (mTcpServer != null)
                    mTcpServer.Stop();
            }
        }

	}
}
