using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik.S3
{
	/// <summary>
	/// Chunked upload to S3-compatible object storage (CloudType "huaweiOBS"), beside QiniuClient.
	/// The multipart upload is opened by the vendor's cloud, which gives the task its bucket, key
	/// and upload id (CloudToken). Each block is a part: the cloud signs its PUT URL
	/// (UrlS3PartAuth), the part is sent there, and the storage's ETag, the MD5 of the part, must
	/// equal the block's own MD5. When every part is in, the cloud joins them (UrlS3PartComplete).
	/// The app holds no storage key, so every signature comes from the cloud.
	/// </summary>
	public class S3Client : IClient
	{
		public event TaskActionDelegate TaskUpdate;

		TaskInfo _task;

		BlkputExtra Extra { get { return _task.BlockExtra; } }

		HttpWebRequest _request;

		public S3Client(TaskInfo task, TaskActionDelegate taskUpdate = null)
		{
			_task = task;
			TaskUpdate = taskUpdate;
		}

		/// <summary>
		/// Sends the blocks in order, skipping those already accepted, so a resumed task goes on
		/// where it stopped; then completes the upload. The calling thread blocks on each request.
		/// </summary>
		public void Start()
		{
			_task.CompleteBlockSize = 0;
			foreach (var block in Extra.Blocks)
			{
				if (!block.OK)
				{
					if (_task.Status != TaskStatusEnum.Start)
						break;
					if (!PutBlock(block))
					{
						onTaskUpdate(TaskStatusEnum.Failed);
						break;
					}
				}
				_task.CompleteBlockSize += block.Length;
				_task.IsBlockChild = true;
				_task.ProgressValue = (int)((_task.CompletedSize * 100) / _task.FileSize);
				onTaskUpdate(_task);
			}

			if (_task.IsNotCancel && _task.Status == TaskStatusEnum.Start)
			{
				onTaskUpdate(Complete() ? TaskStatusEnum.Completed : TaskStatusEnum.Failed);
			}
		}

		public void Stop()
		{
			var request = _request;
			if (request != null)
			{
				request.Abort();
			}
		}

		/// <summary>
		/// The block's bytes from the task's file.
		/// </summary>
		public byte[] ReadBlock(BlkputRet block)
		{
			var body = new byte[block.Length];
			using (FileStream fs = File.OpenRead(_task.FilePath))
			{
				fs.Seek(block.Offset, SeekOrigin.Begin);
				int read = 0;
				while (read < body.Length)
				{
					int n = fs.Read(body, read, body.Length - read);
					if (n <= 0)
						break;
					read += n;
				}
			}
			return body;
		}

		/// <summary>
		/// The checksum of a part as the storage gives it back in the ETag: the MD5 of its bytes in
		/// lowercase hex.
		/// </summary>
		public static string CheckSum(byte[] body)
		{
			using (var md5 = MD5.Create())
			{
				return string.Concat(md5.ComputeHash(body).Select(b => b.ToString("x2")));
			}
		}

		/// <summary>
		/// Tries a block up to TryTimes, a second apart. It is accepted only when the ETag the
		/// storage returns equals the block's MD5.
		/// </summary>
		bool PutBlock(BlkputRet block)
		{
			var body = ReadBlock(block);
			block.CheckSum = CheckSum(body);
			for (int i = 0; i < Math.Max(1, Extra.TryTimes); i++)
			{
				if (!_task.IsNotCancel)
					return false;
				try
				{
					var url = GetPartUrl(block);
					if (url.IsNotEmpty())
					{
						block.ETag = Put(url, body);
						block.IsSent = true;
						block.OK = block.ETag.Trim('"').Compare(block.CheckSum);
						if (block.OK)
							return true;
					}
				}
				catch (Exception ex)
				{
					_task.Error += ex + "\n";
					Log.Warning(ex, "S3Client.PutBlock {0}", block.Index);
				}
				SpinWait.SpinUntil(() => false, 1000);
			}
			return false;
		}

		/// <summary>
		/// Asks the cloud to sign the PUT of one part (part numbers start at 1).
		/// </summary>
		string GetPartUrl(BlkputRet block)
		{
			var json = new JObject
			{
				{ "bucket", _task.CloudBucket },
				{ "key", _task.CloudKey },
				{ "upload_id", _task.CloudToken },
				{ "part_number", block.Index + 1 },
				{ "content_md5", Convert.ToBase64String(SeldeVia.Common.FromHexString(block.CheckSum)) },
				{ "content_length", block.Length },
			};
			var result = WebHelper.Share.PostData(AirSetting.UrlS3PartAuth, json.ToString(Newtonsoft.Json.Formatting.None));
			var reply = result.NoError ? JsonParser.ParseString(result.ToString()) : null;
			if (reply == null || reply.GetInt("code") != 1)
				return string.Empty;
			return reply.GetObject("data")?.GetString("url") ?? string.Empty;
		}

		/// <summary>
		/// PUTs the part to its signed URL and returns the storage's ETag.
		/// </summary>
		string Put(string url, byte[] body)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "PUT";
			request.ContentLength = body.Length;
			request.Headers["Content-MD5"] = Convert.ToBase64String(SeldeVia.Common.FromHexString(CheckSum(body)));
			request.Timeout = 60000;
			_request = request;
			try
			{
				using (var stream = request.GetRequestStream())
				{
					stream.Write(body, 0, body.Length);
				}
				using (var response = (HttpWebResponse)request.GetResponse())
				{
					return response.Headers["ETag"] ?? string.Empty;
				}
			}
			finally
			{
				_request = null;
			}
		}

		/// <summary>
		/// Asks the cloud to join the parts, in part order, by their ETags.
		/// </summary>
		bool Complete()
		{
			var parts = new JArray();
			foreach (var block in Extra.Blocks.OrderBy(aa => aa.Index))
			{
				parts.Add(new JObject { { "part_number", block.Index + 1 }, { "etag", block.ETag } });
			}
			var json = new JObject
			{
				{ "bucket", _task.CloudBucket },
				{ "key", _task.CloudKey },
				{ "upload_id", _task.CloudToken },
				{ "parts", parts },
			};
			var result = WebHelper.Share.PostData(AirSetting.UrlS3PartComplete, json.ToString(Newtonsoft.Json.Formatting.None));
			var reply = result.NoError ? JsonParser.ParseString(result.ToString()) : null;
			return reply != null && reply.GetInt("code") == 1;
		}

		/// <summary>
		/// Status changes are dropped once the task is cancelled, as in QiniuClient.
		/// </summary>
		void onTaskUpdate(TaskStatusEnum status)
		{
			if (_task.IsNotCancel)
			{
				_task.Status = status;
				TaskUpdate?.Invoke(_task, EventArgs.Empty);
			}
		}

		void onTaskUpdate(TaskInfo task)
		{
			if (_task.IsNotCancel && task.IsBlockChild)
			{
				TaskUpdate?.Invoke(task, EventArgs.Empty);
			}
		}
	}
}
