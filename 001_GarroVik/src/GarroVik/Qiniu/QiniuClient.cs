/*
 * Uploads a local file to Qiniu in resumable blocks. Start walks the blocks in the task's
 * BlockExtra, reads each one from disk and sends it through ResumableBlockPut and Mkblock. Mkfile
 * then asks the server to join the stored block contexts into one file. Every HTTP call goes
 * through CallWithBinary, which blocks the caller on _waitEvent while an NSUrlConnection runs on
 * the main thread, and Stop cancels that connection and releases the wait. Block results are
 * written back into Extra.Blocks, so a later run skips blocks already marked OK, and status or
 * progress reaches TaskUpdate only while the task is not cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Foundation;
using Serilog;
using Qiniu;

namespace GarroVik.Qiniu
{
	public class QiniuClient : NSObject, IClient
	{
		/// <summary>
		/// 22 bits give 4 MiB blocks, so BLOCKSIZE is 4,194,304 and blockMashk is 4,194,303.
		/// </summary>
		const int blockBits = 22;

		const int blockMashk = (1 << blockBits) - 1;

		const int BLOCKSIZE = 1 << blockBits;

		private const string UP_HOST = "https://up.qbox.me";

		public BlkputExtra Extra { get; set; }

		public event TaskActionDelegate TaskUpdate;

		private TaskInfo _task;

		public string GetUpToken
		{
			get { return _task != null ? $"UpToken {_task.CloudToken}" : string.Empty; }
		}

		ManualResetEvent _waitEvent = new ManualResetEvent(false);
		NSUrlConnection _conn;

		public QiniuClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
		{
			_task = task;

			Extra = _task.BlockExtra;

			TaskUpdate = taskUpdate;
		}

		/// <summary>
		/// Rounds up to whole blocks. A 10,000,000-byte file gives (10,000,000 + 4,194,303)
		/// &gt;&gt; 22 = 3, and exactly 4,194,304 bytes gives 1.
		/// </summary>
		private int block_count(long fsize)
		{
			return (int)((fsize + blockMashk) >> blockBits);
		}

		public void Start()
		{
			// Recounted from zero on each run, because blocks uploaded earlier are added back in
			// the loop below.
			_task.CompleteBlockSize = 0;

			foreach (var local_blk in Extra.Blocks)
			{
				// A block that an earlier run marked OK only counts toward progress and is not
				// sent again.
				if (local_blk.OK)
				{
					Log.Information("QiniuClient->Block {0} is already upload, total: {1}, size: {2}", local_blk.Index, Extra.Blocks.Length, local_blk.Length);

					_task.CompleteBlockSize += local_blk.Length;
					_task.IsBlockChild = true;
					_task.ProgressValue = (int)((_task.CompletedSize * 100) / _task.FileSize);
					onTaskUpdate(_task);
					continue;
				}

				var status = _task.Status;

				// Once the status leaves Start, no further block is sent.
				if (status != TaskStatusEnum.Start)
					break;

				Log.Information("QiniuClient->Start to upload block {0}, total: {1}, offset: {2}, length: {3}, CompleteBlockSize: {4}", local_blk.Index, Extra.Blocks.Length, local_blk.Offset, local_blk.Length, _task.CompleteBlockSize);

				byte[] body;

				using (FileStream fs = File.OpenRead(_task.FilePath))
				{
					body = new byte[local_blk.Length];

					fs.Seek(local_blk.Offset, SeekOrigin.Begin);

					fs.Read(body, 0, (int)local_blk.Length);
					fs.Close();
				}

				// Results are written back into Extra.Blocks by the block's Index, so Index must
				// equal the block's position in that array.
				var blkput_ret = ResumableBlockPut(body, local_blk.Index, (int)local_blk.Length);
				if (blkput_ret == null || !blkput_ret.OK)
				{
					onTaskUpdate(TaskStatusEnum.Failed);
					break;
				}
			}

			// The file is made only when no block failed and the task is not cancelled. A
			// zero-length file reports 100 percent instead of dividing by zero.
			if (_task.IsNotCancel && _task.Status != TaskStatusEnum.Failed)
			{
				//Make file
				_task.ProgressValue = _task.FileSize > 0 ? (int)((_task.CompletedSize * 100) / _task.FileSize) : 100;
				onTaskUpdate(_task);

				var cret = Mkfile(_task.CloudKey, _task.FileSize);

				if (cret != null && cret.OK)
				{
					onTaskUpdate(TaskStatusEnum.Completed);
				}
				else
				{
					onTaskUpdate(TaskStatusEnum.Failed);
				}
			}
		}

		public void Stop()
		{
			// Cancelling the connection and setting the event lets a thread blocked in
			// CallWithBinary return.
			if (_conn != null)
			{
				_conn.Cancel();
				_conn.Dispose();
				_conn = null;
				_waitEvent.Set();
			}
		}

		private void onTaskUpdate(TaskStatusEnum status)
		{
			// After cancellation, neither the status nor the event is updated.
			if (_task.IsNotCancel)
			{
				_task.Status = status;
				TaskUpdate?.Invoke(_task, EventArgs.Empty);
			}
		}

		private void onTaskUpdate(TaskInfo task)
		{
			if (_task.IsNotCancel)
			{
				// Forwards only tasks flagged IsBlockChild. These are the task itself from Start,
				// or the per-request tasks whose flag CallWithBinary sets from the content type.
				if (task.IsBlockChild)
				{
					if (TaskUpdate != null)
					{
						TaskUpdate(task, EventArgs.Empty);
					}
				}
			}
		}

		private BlkputRet ResumableBlockPut(byte[] body, int blkIdex, int blkSize)
		{


			// The local CRC32 is the reference: a block counts as uploaded only when the server
			// returns the same value.
			var crc32 = CRC32.CheckSumBytes(body, blkSize);


			int count = Extra.TryTimes;

			// Tries up to Extra.TryTimes times. An exception on the last try is rethrown, and a
			// CRC mismatch on the last try returns null, which Start treats as failure.
			for (int i = 0; i < count; ++i)
			{
				if (!_task.IsNotCancel)
				{
					break;
				}
				try
				{
					var result = Mkblock(body, blkSize);
					if (result != null)
					{
						Extra.Blocks[blkIdex].Ctx = result.Ctx;
						Extra.Blocks[blkIdex].Crc32 = result.Crc32;
						Extra.Blocks[blkIdex].CheckSum = result.CheckSum;
						Extra.Blocks[blkIdex].OK = result.OK && crc32 == result.Crc32;
					}
				}
				catch (Exception ex)
				{
					if (i == (count - 1))
						throw ex;

					// SpinUntil with a predicate that never turns true just waits the full 1000 ms
					// before the next try.
					SpinWait.SpinUntil(() => false, 1000);
					continue;
				}

				if (Extra.Blocks[blkIdex] != null && crc32 == Extra.Blocks[blkIdex].Crc32)
					return Extra.Blocks[blkIdex];

				if (i == (count - 1))
				{
					return null;
				}

				SpinWait.SpinUntil(() => false, 1000);
			}

			// Reached when the task is cancelled or TryTimes is zero, and returns whatever the
			// block entry already holds.
			return Extra.Blocks[blkIdex];
		}

		private BlkputRet Mkblock(byte[] firstChunk, int blkSize)
		{
			//注意blkSize可以小于4M，这里是首片，也是创建块指令
			string mkblock_url = $"{UP_HOST}/mkblk/{blkSize}";

			// The whole block goes in one request to /mkblk/{blkSize}, and the ctx in the reply is
			// what Mkfile needs later for this block.
			CallRet ret = CallWithBinary(mkblock_url, "application/octet-stream", new MemoryStream(firstChunk, 0, blkSize), blkSize);

			if (ret.OK)
			{
				//还原结果
				var blkret = new BlkputRet();

				// Missing fields keep their defaults. OK is set whenever the HTTP call succeeded,
				// and ResumableBlockPut still checks crc32.
				var json_content = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(ret.Response);

				object val;
				if (json_content.TryGetValue("ctx", out val))
				{
					blkret.Ctx = (string)val;
				}
				if (json_content.TryGetValue("checksum", out val))
				{
					blkret.CheckSum = (string)val;
				}
				if (json_content.TryGetValue("crc32", out val))
				{
					blkret.Crc32 = Convert.ToUInt32(val);
				}
				blkret.OK = true;

				return blkret;
			}

			return null;
		}

		private CallRet Mkfile(string key, long fsize)
		{
			StringBuilder sb = new StringBuilder();

			// Builds a path such as /mkfile/10000000, then optional key, mimeType, meta and
			// callback segments, each value in URL-safe Base64.
			sb.AppendFormat("{0}/mkfile/{1}", UP_HOST, fsize);
			if (key != null)
			{
				//"aaa/bbb.mp3"===>> "YWFhL2JiYi5tcDM="
				sb.AppendFormat("/key/{0}", Base64URLSafe.ToBase64URLSafe(key));
			}

			if (!string.IsNullOrEmpty(Extra.MimeType))
			{
				sb.AppendFormat("/mimeType/{0}", Base64URLSafe.ToBase64URLSafe(Extra.MimeType));
			}
			if (!string.IsNullOrEmpty(Extra.CustomMeta))
			{
				sb.AppendFormat("/meta/{0}", Base64URLSafe.ToBase64URLSafe(Extra.CustomMeta));
			}

			if (Extra.CallbackParams != null && Extra.CallbackParams.Count > 0)
			{
				StringBuilder sb2 = new StringBuilder();

				foreach (string key2 in Extra.CallbackParams.Keys)
				{
					sb2.AppendFormat("/{0}/{1}", key2, Base64URLSafe.ToBase64URLSafe(Extra.CallbackParams[key2]));
				}

				sb.Append(sb2.ToString());
			}

			// The body is every block's ctx in array order, joined by commas: three blocks give
			// "c1,c2,c3". Extra.Blocks must therefore be in file order.
			var count = Extra.Blocks.Length;

			// 把分块结果串起来
			using (Stream body = new MemoryStream())
			{
				for (int i = 0; i < count; ++i)
				{
					var ctx = Encoding.ASCII.GetBytes(Extra.Blocks[i].Ctx);

					body.Write(ctx, 0, ctx.Length);

					if (i != (count - 1))
					{
						body.WriteByte(Convert.ToByte(','));
					}
				}

				body.Seek(0, SeekOrigin.Begin);

				return CallWithBinary(sb.ToString(), "text/plain", body, body.Length);
			}
		}

		public CallRet CallWithBinary(string url, string contentType, Stream body, long length)
		{
			try
			{
				var data = new NSMutableData();

				var request = new NSMutableUrlRequest(NSUrl.FromString(url));

				request.HttpMethod = "POST";

				request["Content-Type"] = contentType;
				request["Content-Length"] = length.ToString();
				request["Authorization"] = GetUpToken;

				request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
				request.TimeoutInterval = 20;

				// The stream is copied into NSData and then disposed below, so the caller must not
				// reuse it.
				body.Position = 0;
				var buf = NSData.FromStream(body);
				if (buf == null)
				{
					throw new Exception("data is null");
				}

				data.AppendData(buf);

				request.Body = data;

				body.Dispose();
				buf.Dispose();

				// Reset before the request starts, so a signal left over from an earlier call
				// cannot end this wait early.
				_waitEvent.Reset();

				// A fresh TaskInfo tracks this single request's size and status for the connection
				// delegate.
				TBUrlConnectionDelegate ucd = new TBUrlConnectionDelegate(new TaskInfo
				{
					FileSize = length,
					IsBlockChild = contentType.Compare("application/octet-stream"),
					Status = TaskStatusEnum.Start,
					Url = url
				});

				// Any status other than Start from the delegate marks the request as finished and
				// wakes the waiting thread.
				ucd.TaskUpdate += (sender, e) =>
				{
					onTaskUpdate(sender);

					if (sender.Status != TaskStatusEnum.Start)
						_waitEvent.Set();
				};


				// The connection is started on the main thread while this thread waits on WaitOne.
				// Calling CallWithBinary from the main thread would block the queued start.
				BeginInvokeOnMainThread(() =>
				{
					this._conn = NSUrlConnection.FromRequest(request, ucd);
					_conn.Start();
				});

				_waitEvent.WaitOne();

				// Returns the delegate's status code and received body, or an empty string when
				// nothing was received.
				return new CallRet((HttpStatusCode)(int)ucd.StatusCode, null != ucd.RecvData ? ucd.RecvData.ToString() : "");
			}
			catch (Exception e)
			{
				// Failures are appended to the task's error text and returned as a 400 CallRet
				// rather than thrown.
				_task.Error += e.ToString() + "\n";
				Log.Warning(e, "Qiniu.CallWithBinary");
				return new CallRet((HttpStatusCode)400, e);
			}
		}
	}
}
