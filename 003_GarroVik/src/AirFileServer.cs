/*
 * Runs one TCP listener on this machine's IP, at a port found by scanning netstat output, and
 * publishes that port in FILE_SERVER_PORT. Each accepted socket goes to TransferManager as a
 * TaskSocket on its own thread. Start launches StartThread under TID_FILE_SERVER through
 * ThreadManager. The accept loop runs while isStart is set and AirSocket reports a connection.
 * Stop clears isStart before stopping the listener, so the exception that interrupts AcceptSocket
 * ends the loop instead of restarting it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    public class AirFileServer
    {
        private const string TID_FILE_SERVER = "TID_FILE_SERVER";

        private const string TID_FILE_SERVER_CHILD = "TID_FILE_SERVER_CHILD";

        /// <summary>
        /// Created on the first read of Shares; every caller then uses this one instance and its
        /// isStart flag.
        /// </summary>
        private static AirFileServer _shares = null;

        private TcpListener tcpListener;

        private bool isStart;

        /// <summary>
        /// Stays "0" until StartThread picks a port; BatchTask sends it to devices as the filePort
        /// in its verify message.
        /// </summary>
        public static string FILE_SERVER_PORT = "0";

        private AirFileServer()
        {
            
        }

        public static AirFileServer Shares
        {
            get
            {
                if (_shares == null)
                {
                    _shares = new AirFileServer();
                }
                return _shares;
            }
        }

        public void Start(string fromModule)
        {
            // Set even when the thread is already alive; in that case no second listener is
            // started.
            this.isStart = true;

            Log.Information("FileServer Start ({FROM})", fromModule);

            try
            {
                if (ThreadManager.Shares.IsAlive(TID_FILE_SERVER))
                {
                    return;
                }

                ThreadManager.Shares.Add(TID_FILE_SERVER, StartThread);
            }
            catch(Exception ex)
            {
                Log.Warning(ex, TID_FILE_SERVER);
            }
        }

		void CloseSocket()
        {
            if(tcpListener!= null)
            {
                try
                {
                    tcpListener.Stop();
                }
                catch (ThreadAbortException)
                {

                }
                catch (Exception e)
                {
                    Console.WriteLine("FileServerClose" + e.ToString());
                }
            }

            // Ends the per-connection threads, whose ids all begin with this prefix, after the
            // listener has stopped.
            ThreadManager.Shares.AbortAll(TID_FILE_SERVER_CHILD);

        }

        public void Stop()
        {
            try
            {
                // Cleared first so that the accept loop's catch sees false and does not add
                // StartThread again.
                this.isStart = false;

                if (tcpListener != null)
                {
                    try
                    {
                        tcpListener.Stop();
                    }
                    catch { }
                }

                ThreadManager.Shares.Abort(TID_FILE_SERVER);
                ThreadManager.Shares.AbortAll(TID_FILE_SERVER_CHILD);
            }
            catch (ThreadAbortException)
            {
                
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "FileServerClose");
            }
        }

        public void StartThread()
        {
            try
            {
                string ipAddress = Common.GetIPAddress();
                Log.Information("FileServer at: {address}", ipAddress);
                if (string.IsNullOrEmpty(ipAddress))
                {
                    return;
                }

                // The first port tried is 30001; see GetUnusedPort.
                int port = GetUnusedPort();
                FILE_SERVER_PORT = port.ToString();

                if (!IPAddress.TryParse(ipAddress, out var ipAddr))
                {
                    return;
                }
                tcpListener = new TcpListener(ipAddr, port);
                tcpListener.Start();

                // Reached only when the address is non-empty and parses and the listener has
                // started; otherwise the method returns earlier without this call.
                AirSocket.Shares.PushPCInfo();

                while (this.isStart)
                {
                    try
                    {
                        Log.Information("Waiting for a connection on {ipaddr}:{port}", ipAddress, port);

                        // Losing the push connection ends the loop at its next pass, and the
                        // finally block then stops the listener.
                        if (!AirSocket.Shares.IsConnected)
                            break;

                        // Blocks until a peer connects; stopping the listener from Stop or
                        // CloseSocket makes this throw into the catch below.
                        var client = tcpListener.AcceptSocket();
                        client.SendBufferSize = 30 * 1024;
                        client.ReceiveBufferSize = 30 * 1024;
                        client.ReceiveTimeout = 5 * 1000;
                        client.SendTimeout = 5 * 1000;

                        Log.Information("Accept New Socket: {blocking} {remote}", client.Blocking, client.RemoteEndPoint.ToString());

                        // One thread id per connection: the child prefix followed by the current
                        // Unix milliseconds.
                        var tid = TID_FILE_SERVER_CHILD + DateTimeHelper.CurrentUnixMilliseconds;
                        ThreadManager.Shares.Add(tid, () =>
                        {

                            TransferManager.Shares.Add(new TaskSocket(client));

                        });
                    }
                    catch
                    {
                        CloseSocket();

                        if (this.isStart)
                        {
                            // Registers this method again under the same id, which picks a fresh
                            // port, but only while isStart is still true.
                            ThreadManager.Shares.Add(TID_FILE_SERVER, this.StartThread, true);
                        }
                        break;
                    }
                }

            }
            catch(ThreadAbortException)
            {
               
            }
            catch (SocketException ex)
            {
                Log.Warning(ex, "FileServer on");
            }
            finally
            {
                if (tcpListener != null)
                {
                    tcpListener.Stop();
                }
            }
          
        }

        int GetUnusedPort()
        {
            // Worked example: if netstat lists entries for :30001 but none for :30002, the method
            // returns 30002.
            int startPort = 30000;
            try
            {
                bool canUse = false;

                do
                {
                    startPort++;

                    canUse = false;

                    // A port counts as taken when the netstat output for ":port", with carriage
                    // returns removed, is not empty; the loop then moves on to the next port.
                    canUse = !AirHelper.DoTaskAndReturn("netstat", new string[] { "-an", ":" + startPort }).Replace("\r", "").IsEmpty();

                } while (canUse);
            }
            catch (Exception ex)
            {
                // On failure the port reached so far is returned as it is.
                Log.Warning(ex, "Find Free TCP Port");
            }

            return startPort;
        }
    }
}
