/*
 * Runs a line-oriented TCP client on SocketAsyncEventArgs. Open resolves the address and connects
 * asynchronously. On success, KeepAlive is set, Opened is raised and a receive loop starts; it
 * buffers bytes until a read ends in CRLF, then raises MessageReceived for each non-empty line not
 * starting with '$'. Send queues strings under mLocker, and mSending keeps a single send chain
 * running, each completed send dequeuing the next. Callbacks run on socket completion threads or
 * synchronously on the caller's thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using quameVik.CoreFoundation;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace quameVik.Android
{
	public class AirTcpClient
	{
		#region Event
		private EventHandler mOpened;
		public event EventHandler Opened
		{
			add
			{
				// Lock-free subscribe: the combined delegate is swapped in only if the field still
				// holds the value read. If another thread changed it, CompareExchange returns the
				// newer value and the loop retries with it. The other three events use the same
				// pattern.
				var handler = mOpened;
				EventHandler h;
				do
				{
					h = handler;
					handler = System.Threading.Interlocked.CompareExchange (ref mOpened, h + value, h);
				} while (handler != h);
			}
			remove
			{
				var handler = mOpened;
				EventHandler h;
				do
				{
					h = handler;
					handler = System.Threading.Interlocked.CompareExchange (ref mOpened, h - value, h);
				} while (handler != h);
			}
		}

		private EventHandler mClosed;
		public event EventHandler Closed
		{
			add
			{
				var handler = mClosed;
				EventHandler h;
				do
				{
					h = handler;
					handler = System.Threading.Interlocked.CompareExchange (ref mClosed, h + value, h);
				} while (handler != h);
			}
			remove
			{
				var handler = mClosed;
				EventHandler h;
				do
				{
					h = handler;
					handler = System.Threading.Interlocked.CompareExchange (ref mClosed, h - value, h);
				} while (handler != h);
			}
		}

		private EventHandler<ErrorEventArgs> mError;
		public event EventHandler<ErrorEventArgs> Error
		{
			add
			{
				var handler = mError;
				EventHandler<ErrorEventArgs> h;
				do
				{
					h = handler;
					handler = System.Threading.Interlocked.CompareExchange (ref mError, h + value, h);
				} while (handler != h);
			}
			remove
			{
				var handler = mError;
				EventHandler<ErrorEventArgs> h;
				do
				{
					h = handler;
					handler = System.Threading.Interlocked.CompareExchange (ref mError, h - value, h);
				} while (handler != h);
			}
		}

		private EventHandler<MessageReceivedEventArgs> mMessageReceived;
		public event EventHandler<MessageReceivedEventArgs> MessageReceived
		{
			add
			{
				var handler = mMessageReceived;
				EventHandler<MessageReceivedEventArgs> h;
				do
				{
					h = handler;
					handler = System.Threading.Interlocked.CompareExchange (ref mMessageReceived, h + value, h);
				} while (handler != h);
			}
			remove
			{
				var handler = mMessageReceived;
				EventHandler<MessageReceivedEventArgs> h;
				do
				{
					h = handler;
					handler = System.Threading.Interlocked.CompareExchange (ref mMessageReceived, h - value, h);
				} while (handler != h);
			}
		}
		#endregion
		private Socket mClient;
		public Socket Client {
			get {
				return this.mClient;
			}
		}
		SocketAsyncEventArgs mSendArgs;
		/// <summary>
		/// True while a send chain is running. It is read and written only under mLocker, so Send
		/// and StartSend agree on who starts the next send.
		/// </summary>
		bool mSending;
		SocketAsyncEventArgs mRecvArgs;
		AirTcpState mState = AirTcpState.None;
		string mUri = string.Empty;
		/// <summary>
		/// Holds bytes across reads until a read ends in CRLF; it is null between messages.
		/// </summary>
		MemoryStream mMemoryStream;
		object mLocker = new object ();
		Queue<string> mQueueMsg=new Queue<string>();
		public AirTcpClient (string uri)
		{
			mUri = uri;
		}

		private void OnOpened ()
		{
			if (this.mOpened != null)
				this.mOpened (this, EventArgs.Empty);
		}

		private void OnClosed ()
		{
			if (this.mClosed != null)
				this.mClosed (this, EventArgs.Empty);
		}

		private void OnError (string errMsg)
		{
			if (this.mError != null)
				this.mError (this, new ErrorEventArgs (new Exception(errMsg)));
		}

		private void OnMessageReceived (string msg)
		{
			if (this.mMessageReceived != null)
				this.mMessageReceived (this, new MessageReceivedEventArgs (msg));
		}

		/// <summary>
		/// Returns true only if this call closed the socket, so the Closed event fires at
		/// most once per socket.
		/// </summary>
		private bool EnsureSocketClosed ()
		{
			bool r = false;
			try {
				if (mClient != null) {
					r = true;
					mClient.Close ();
					mClient = null;
				}
			} catch (Exception ex) {
				Common.LogException(ex.ToString(),"AirTcpClient.EnsureSocketClosed");
			}
			return r;
		}

		private EndPoint ResolveUri (string strUri, int defaultPort)
		{
			IPAddress ipAddress = null;
			int port = defaultPort;

			if (string.IsNullOrEmpty (strUri))
				return null;

			try {

				if (!strUri.StartsWith ("http://")) {
					strUri = "http://" + strUri;
				}

				Uri uri = new Uri (strUri);
				port = uri.Port;

				if (port <= 0) {
					port = defaultPort;
				}
				if (!IPAddress.TryParse (uri.Host, out ipAddress)) {
					IPAddress[] ips = Dns.GetHostAddresses (uri.Host);
					if (ips != null && ips.Length > 0) {
						ipAddress = ips [0];
					}
				}
			} catch (System.Exception ex) {
				Common.Log("AirTcpClient.ResolveUri.ex = "+ex.Message);
			}

			if (ipAddress != null)
				return new IPEndPoint (ipAddress, port);

			return null;

		}

		SocketAsyncEventArgs CreateAsyncConnect (EndPoint remote)
		{
			SocketAsyncEventArgs args = new SocketAsyncEventArgs ();
			args.RemoteEndPoint = remote;
			args.Completed += ProcessConnect;
			return args;
		}

		SocketAsyncEventArgs CreateAsyncSend ()
		{
			SocketAsyncEventArgs args = new SocketAsyncEventArgs ();	
			args.Completed += ProcessSend;
			byte[]bytes=new byte[1024*5];
			args.SetBuffer(bytes,0,bytes.Length);
			return args;
		}

		SocketAsyncEventArgs CreateAsyncRecv ()
		{
			SocketAsyncEventArgs args = new SocketAsyncEventArgs ();	
			args.Completed += ProcessRecv;
			byte[] bytes = new byte[1024 * 5];
			args.SetBuffer (bytes, 0, bytes.Length);
			return args;
		}

		void ProcessConnect (object sender, SocketAsyncEventArgs e)
		{
			try {
				e.Completed -= ProcessConnect;
				// mClient is null if Close ran before the connect completed, and that case is
				// reported as a failed connect.
				if (e.SocketError != SocketError.Success || mClient == null) {
					mState = AirTcpState.Error;
					OnError ("Connect failed.");
				} else {
					mState = AirTcpState.Open;
					mClient.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
					OnOpened ();
					StartReceive ();
				}
			}catch(Exception ex){
				mState = AirTcpState.Error;
				OnError ("Connect failed.");
				Common.LogException(ex.ToString(),"AirTcpClient.ProcessConnect");
			}
		}

		void ProcessSend (object sender, SocketAsyncEventArgs e)
		{
			try {
				if (e.SocketError != SocketError.Success) {
					lock (mLocker) {
						mSending = false;
					}
					// Shutdown, abort and reset errors end the send chain quietly; other errors
					// move to the Error state.
					if (!IsIgnorableSocketError ((int)e.SocketError)) {
						mState = AirTcpState.Error;
						OnError ("Receive failed.");
					}
					return;
				}
				// Zero bytes sent is read as a closed connection.
				if (e.BytesTransferred == 0) {
					//连接被关闭
					lock (mLocker) {
						mSending = false;
					}
					if (EnsureSocketClosed ()) {
						this.OnClosed ();
					}
					return;
				}

				// The chain continues: StartSend dequeues the next message, or clears mSending
				// when the queue is empty.
				StartSend();
			}catch(Exception ex){
				Common.LogException(ex.ToString(),"AirTcpClient.ProcessReceive");
			}
		}

		void ProcessRecv (object sender, SocketAsyncEventArgs e)
		{
			try {
				if (e.SocketError != SocketError.Success) {

					if (!IsIgnorableSocketError ((int)e.SocketError)) {
						mState = AirTcpState.Error;
						EnsureSocketClosed ();
						OnError ("Receive failed.");
					}
					return;
				}
				if (e.BytesTransferred == 0) {
					//连接被关闭
					if (EnsureSocketClosed ()) {
						OnClosed ();
					}
					return;
				}
				if (mMemoryStream == null) {
					mMemoryStream = new MemoryStream ();
				}
				mMemoryStream.Write (e.Buffer, e.Offset, e.BytesTransferred);
				// The CRLF check looks only at the end of this read; the buffer starts at offset
				// 0. Example: reads of "abc\r\nde" then "f\r\n" keep the first, and the second
				// flushes "abc\r\ndef\r\n" as "abc" and "def".
				if (e.BytesTransferred >= 2 && e.Buffer [e.BytesTransferred - 1] == 0x0a && e.Buffer [e.BytesTransferred - 2] == 0x0d) {
					byte[] btmsg = mMemoryStream.ToArray ();
					string msg = Encoding.UTF8.GetString (btmsg);
					string[]sp = msg.Split(new string[]{"\r\n"},StringSplitOptions.RemoveEmptyEntries);
					Common.Log("AirTcpClient.ProcessRecv = "+msg);
					foreach(var s in sp){
						// Lines starting with '$' are logged with the rest but raise no event.
						if(s.StartsWith("$"))
							continue;
						this.OnMessageReceived (s);
					}

					mMemoryStream.Close ();
					mMemoryStream.Dispose ();
					mMemoryStream = null;
				}

				// Each read arms the next one until the socket closes or errors.
				StartReceive ();			

			}catch(Exception ex){
				Common.LogException(ex.ToString(),"AirTcpClient.ProcessReceive");
			}		
		}

		bool IsIgnorableSocketError(int errorCode){
			if (errorCode==(int)SocketError.Shutdown
			    || errorCode==(int)SocketError.ConnectionAborted
			    || errorCode==(int)SocketError.ConnectionReset
			    || errorCode==(int)SocketError.OperationAborted
			    )
				return true;
			return false;
		}

		/// <summary>
		/// Serves two uses under mLocker. A non-empty msg is enqueued and empty is returned; an
		/// empty msg dequeues the oldest message, or returns empty when none is queued. The lock is
		/// re-entrant, so StartSend can call this while already holding it.
		/// </summary>
		string QueueMsg(string msg){
			string r = string.Empty;
			lock (mLocker) {
				try {
					if (string.IsNullOrEmpty (msg)) {
						if (mQueueMsg.Count > 0)
						    r = mQueueMsg.Dequeue ();
					} else {
					    mQueueMsg.Enqueue (msg);
					}
				}catch(Exception ex){
					Common.LogException(ex.ToString (),"AirTcpClient.QueueMsg");
				}
			}
			return r;
		}

		void StartSend(){
			bool willRaiseEvent = true;
			try{


				if (mSendArgs != null) {
					// Unhooking the old args keeps a late completion of them from calling
					// ProcessSend again.
					mSendArgs.Completed -= ProcessSend;
				}
				mSendArgs = CreateAsyncSend ();
				string msg;
				// Dequeuing and clearing mSending happen in one locked step. A Send that enqueues
				// just after therefore sees mSending false and starts a new chain rather than
				// leaving its message waiting.
				lock (mLocker) {
					msg=QueueMsg(string.Empty);
					if (string.IsNullOrEmpty (msg))
						mSending = false;
				}
				if (string.IsNullOrEmpty (msg))
				    return;

				byte[]bytes=Encoding.UTF8.GetBytes(msg);
				mSendArgs.SetBuffer(bytes,0,bytes.Length);
				willRaiseEvent = mClient.SendAsync(mSendArgs);
			
			
			}catch(Exception ex){
				Common.LogException(ex.ToString(),"AirTcpClient.ThreadSend");
				lock (mLocker) {
					mSending = false;
				}
			}


			// SendAsync returning false means it finished synchronously and Completed will not
			// fire, so the result is processed here. ReceiveAsync and ConnectAsync below are
			// handled the same way.
			if (!willRaiseEvent) {
				ProcessSend(this.Client,mSendArgs);
			}
		}

		void StartReceive(){
			bool willRaiseEvent=true;
			try{
				// The receive loop ends once the socket is closed or disconnected.
				if (mClient == null || !mClient.Connected)
					return;
				if (mRecvArgs == null) {
					mRecvArgs = CreateAsyncRecv ();
				}
				willRaiseEvent = mClient.ReceiveAsync (mRecvArgs);
			}catch(Exception ex){
				Common.LogException(ex.ToString(),"AirTcpClient.StartReceive");
			}

			if (!willRaiseEvent) {
				ProcessRecv (mClient, mRecvArgs);
			}
		}

		public void Open ()
		{
			try {
				// Open proceeds only from None, so after Close or a failure this instance cannot
				// connect again.
				if (mState != AirTcpState.None) {
					return;
				}
				EndPoint uri = ResolveUri (mUri, 80);			
				mState = AirTcpState.Connecting;	
				mClient = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				if (uri == null) {
					OnError ("无法解析域名.\t"+this.mUri);
				} else {
					SocketAsyncEventArgs args=CreateAsyncConnect (uri);
					if (!this.mClient.ConnectAsync (args))
						ProcessConnect (this.mClient, args);
				}
			} catch (Exception ex) {
				Common.LogException(ex.ToString(),"AirTcpClient.Open");
				OnError (ex.ToString() + this.mUri);
			}
		}

		public void Close ()
		{
			try {
				// Close raises no Closed event.
				if (this.mClient != null) {
					this.mClient.Close ();
					this.mClient = null;
				}
				this.mState = AirTcpState.Closed;
			} catch (Exception ex) {
				Common.LogException(ex.ToString(),"AirTcpClient.Close");
			}
		}

		/// <summary>
		/// Send can be called again while an earlier send is still in flight; the message is queued
		/// and goes out when the pending send completes.
		/// </summary>
		public void Send (string msg)
		{
			try {
				bool start;
				// Enqueuing and testing mSending share one lock, so only the caller that finds no
				// chain running starts one.
				lock (mLocker) {
					this.QueueMsg(msg);
					start = !mSending;
					mSending = true;
				}
				if (start)
					StartSend();
			} catch (Exception ex) {
				Common.LogException(ex.ToString(),"AirTcpClient.Send");
			}
		}
	}
}
