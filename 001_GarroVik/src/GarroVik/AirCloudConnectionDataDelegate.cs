/*
 * Downloads one AirCloudItem through NSUrlConnection callbacks. ReceivedResponse reads the MD5
 * header, decides whether to resume and opens the temp file. ReceivedData writes each chunk, and
 * FinishedLoading moves the temp file to the local path and checks its MD5. The outcome is stored
 * in the item's State, and close signals an event so that a thread blocked in WaitOne wakes once
 * the transfer ends in any state. Older devices take a simpler path with no offsets, while others
 * write at a saved offset that survives restarts.
 */
using System;
using System.Linq;
using Foundation;
using System.Threading;
using System.IO;
using SeldeVia;

namespace GarroVik
{
	/// <summary>
	/// Air cloud connection data delegate.
	/// </summary>
	public class AirCloudConnectionDataDelegate : NSUrlConnectionDataDelegate
	{
		readonly AirCloudItem _item;
		NSMutableData _receiveData;
		FileStream _stream;
		/// <summary>
		/// Set once by close and then nulled. After that, WaitOne returns at once and later close
		/// calls only close the stream.
		/// </summary>
		ManualResetEvent _waitOne = new ManualResetEvent(false);
		nuint _writeFileMaxSize = 10000;
		private bool _isLessGarroVik322 = false;
		long _fileSize = 0;

		public AirCloudConnectionDataDelegate(AirCloudItem item)
		{
			this._item = item;
			// Fixed for the whole download: when true, chunks are appended without seeking and the
			// whole file is hashed; otherwise writes seek to the saved offset and GetFileHash gets
			// a second argument of 20 MiB (20,971,520).
			_isLessGarroVik322 = AirDevice_Extensions.IsLessGarroVik322(_item.Adapter.Device);

		}

		public override void FailedWithError(NSUrlConnection connection, NSError error)
		{
			// Marks the item NetWorkError and releases the waiter; the temp file and the plist
			// offset are not deleted here.
			close(AirCloudStateEnum.NetWorkError);
		}

		public void WaitOne()
		{
			// Read once into a local so that a close on another thread that nulls the field cannot
			// cause a null dereference between the check and the wait.
			var waitOne = this._waitOne;
			if (waitOne != null)
			{
				waitOne.WaitOne();
			}
		}

		private void close()
		{
			// The stream is closed before the event is set, so a woken waiter never sees the temp
			// file still open for writing.
			closeSteam();
			if (_waitOne != null)
			{
				_waitOne.Set();
				_waitOne = null;
			}
		}

		private void close(AirCloudStateEnum state)
		{
			// The state is assigned before signalling, so the waiter reads the final state.
			this._item.State = state;
			close();
		}

		private void closeSteam()
		{
			if (_stream != null)
			{
				_stream.Close();
				_stream = null;
			}
			if (_receiveData != null)
			{
				_receiveData.Dispose();
				_receiveData = null;
			}
		}

		public override void FinishedLoading(NSUrlConnection connection)
		{
			// The stream must be closed before the temp file can be moved and hashed.
			closeSteam();
			AirCloudStateEnum state = AirCloudStateEnum.None;
			if (File.Exists(_item.DownItem.TempFile))
			{
				// Any earlier copy at the destination is removed before the temp file is moved
				// there.
				LocalizationExtensions.DeleteFile(_item.LocalFilePath);
				if (LocalizationExtensions.MoveTo(_item.DownItem.TempFile, _item.LocalFilePath))
				{
					var md5 = _isLessGarroVik322 ? FileHelper.GetFileHash(_item.LocalFilePath) : FileHelper.GetFileHash(_item.LocalFilePath, (1024 * 1024 * 20));
					// A 31-character server MD5 gets one leading '0' so it has the 32 characters
					// of a hex MD5 before the comparison.
					if (_item.MD5.IsNotEmpty() && _item.MD5.Length == 31)
					{
						_item.MD5 = "0" + _item.MD5;
					}
					state = (md5.Compare(_item.MD5)) ? AirCloudStateEnum.Completed : AirCloudStateEnum.MD5CheckFail;
					Log.Information("AirCloud->FinishedLoading->File ={0}, Md5 of local = {1}, Md5 of Server = {2}", Path.GetFileName(_item.LocalFilePath), md5, _item.MD5);
				}
				else
				{
					state = AirCloudStateEnum.MoveFail;
				}
			}
			else
			{
				state = AirCloudStateEnum.NoTempFile;
			}
			// The temp and plist files are removed whatever the outcome, so the next attempt after
			// a failed move or MD5 check starts from zero.
			_item.DownItem.Clear();
			close(state);
		}

		public override void ReceivedData(NSUrlConnection connection, NSData data)
		{
			try
			{
				if (data != null && _item != null)
				{
					_fileSize += (long)data.Length;
					// A chunk whose string form starts with {"err" is taken as a server error body
					// and ends the transfer as NoFileError. This is checked on every chunk, not
					// only the first.
					if (data.ToString().StartsWith("{\"err\"", StringComparison.OrdinalIgnoreCase))
					{
						close(AirCloudStateEnum.NoFileError);
					}
					else if (_item.Adapter.State == AirCloudStateEnum.Cancel)
					{
						// Cancellation is polled on each chunk through the adapter's state. The
						// connection is cancelled before close so that no more data arrives.
						connection.Cancel();
						close(AirCloudStateEnum.Cancel);
					}
					else
					{
						_item.State = AirCloudStateEnum.Running;
						if (_isLessGarroVik322)
						{
							//适配split接口之前的版本使用NSData
							writeToNSData(data);
						}
						else
						{
							// The newer path writes at the resume offset and advances it.
							writeToFile(data.ToArray());
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "AirCloudConnectionDataDelegate.ReceivedData");
			}
		}

		private void writeToFile(byte[] buff)
		{
			try
			{
				// _stream is null until ReceivedResponse opens it and again after close; chunks
				// arriving then are dropped.
				if (_stream != null && buff != null && buff.Length > 0)
				{
					if (_item.UseBreakpoint && _item.DownItem.ReceiveSize > 0)
					{
						// Each write seeks to the saved offset, which the previous write advanced.
						// For example, offset 20,971,520 plus a 65,536-byte chunk makes the next
						// write start at 21,037,056.
						this._stream.Seek(_item.DownItem.ReceiveSize, SeekOrigin.Begin);
					}
					_stream.Write(buff, 0, buff.Length);
					if (_item.UseBreakpoint)
					{
						// The setter writes the plist on every chunk, so a restart can resume
						// right after the last written byte.
						this._item.DownItem.ReceiveSize += buff.Length;
					}
				}
			}
			catch (IOException io)
			{
				// Any write error ends the transfer as WriteFail and releases the waiter.
				close(AirCloudStateEnum.WriteFail);
				Log.Warning(io, "AirCloudConnectionDataDelegate.writeToFile");
			}
			catch (Exception ex)
			{
				close(AirCloudStateEnum.WriteFail);
				Log.Warning(ex, "AirCloudConnectionDataDelegate.writeToFile");
			}
		}

		private void writeToFile()
		{
			try
			{
				if (_stream != null && _receiveData != null && _receiveData.Length > 0)
				{
					var buff = _receiveData.ToArray();
					if (_item.UseBreakpoint && _item.DownItem.ReceiveSize > 0)
					{
						this._stream.Seek(_item.DownItem.ReceiveSize, SeekOrigin.Begin);
					}
					_stream.Write(buff, 0, (int)_receiveData.Length);
					if (_item.UseBreakpoint)
					{
						this._item.DownItem.ReceiveSize += (long)_receiveData.Length;
					}
					_receiveData.SetData(new NSData());
				}
			}
			catch (IOException io)
			{
				close(AirCloudStateEnum.WriteFail);
				Log.Warning(io, "AirCloudConnectionDataDelegate.writeToFile");
			}
			catch (Exception ex)
			{
				close(AirCloudStateEnum.WriteFail);
				Log.Warning(ex, "AirCloudConnectionDataDelegate.writeToFile");
			}
		}

		private void writeToNSData(NSData data)
		{
			// Appends at the stream's current position and never updates ReceiveSize, so this path
			// records no resume offset.
			if (_stream != null && data != null && data.Length > 0)
			{
				_stream.Write(data.ToArray(), 0, (int)data.Length);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Disposing the delegate also closes the file and releases any waiter.
			close();
		}

		public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
		{
			try
			{
				var urlResponse = response as NSHttpUrlResponse;
				if (urlResponse != null)
				{
					var allHeadField = urlResponse.AllHeaderFields;
					if (allHeadField != null)
					{
						if (allHeadField.ContainsKey(new NSString("MD5")))
						{
							// Kept for the hash comparison in FinishedLoading.
							_item.MD5 = allHeadField.ValueForKey(new NSString("MD5")).ToString();
						}
						//截取文件HeadResponse 文件长度的大小与文文件大小一样则从新开始下载.
						if (allHeadField.ContainsKey(new NSString("Content-Length")))
						{
							if (_item.DownItem.ReceiveSize > 0)
							{
								long len = 0;
								if (long.TryParse(allHeadField.ValueForKey(new NSString("Content-Length")).ToString(), out len))
								{
									// When a saved offset exists but Content-Length equals the
									// full item size, the server is sending the whole file.
									// Resuming is turned off and the old side files are deleted.
									// For example, Size 30 MB with 10 MB saved and a
									// Content-Length of 30 MB restarts at offset 0.
									if (len == _item.Size)
									{
										_item.UseBreakpoint = false;
										_item.DownItem.Clear();
										Log.Information("AirCloudConnectionDataDelegate.ReceivedResponse.UseBreakpoint = false, file = {0}", _item.FilePath);
									}
								}
							}
						}
					}
					urlResponse.Dispose();
				}
				Folder.CreateFolder(Path.GetDirectoryName(_item.DownItem.TempFile));
				// A resumed transfer keeps the existing temp file and writes at the saved offset;
				// otherwise FileMode.Create truncates it and writing starts at offset 0.
				var mode = (_item.UseBreakpoint && _item.DownItem.ReceiveSize > 0) ? FileMode.OpenOrCreate : FileMode.Create;
				_stream = new FileStream(_item.DownItem.TempFile, mode, FileAccess.Write);
			}
			catch (IOException io)
			{
				// An IO error while opening the temp file gives WriteFail; any other failure gives
				// NoFileError.
				close(AirCloudStateEnum.WriteFail);
				Log.Warning(io, "TBUrlConnectionDelegate.ReceivedResponse");
			}
			catch (Exception ex)
			{
				close(AirCloudStateEnum.NoFileError);
				Log.Warning(ex, "TBUrlConnectionDelegate.ReceivedResponse");
			}
		}
	}
}
