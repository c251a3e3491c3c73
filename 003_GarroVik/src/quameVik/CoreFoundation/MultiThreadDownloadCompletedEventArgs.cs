/*
 * Holds the result of a multi-threaded download: the target file path, the total and received byte
 * counts, and cancel and delete flags. Progress and success are worked out from the two byte
 * counts, and the temporary and config paths are built from the file path.
 */
using System;

namespace quameVik.CoreFoundation
{
	public class MultiThreadDownloadCompletedEventArgs : EventArgs
	{
		public string FilePath
		{
			get
			{
				return this.filePath;
			}
			set
			{
				this.filePath = value;
			}
		}

		public long ResourceSize
		{
			get
			{
				return this.resourceSize;
			}
			set
			{
				this.resourceSize = value;
			}
		}

		public long ReceiveSize
		{
			get
			{
				return this.receiveSize;
			}
			set
			{
				this.receiveSize = value;
			}
		}

		public bool Cancel
		{
			get
			{
				return this.cancel;
			}
			set
			{
				this.cancel = value;
			}
		}

		public string TempPath
		{
			get
			{
				// For a FilePath of "a.bin" this gives "a.bin_txdld", so ConfigPath is
				// "a.bin_txdld/_config".
				return this.FilePath + "_txdld";
			}
		}

		public string ConfigPath
		{
			get
			{
				return this.TempPath + "/_config";
			}
		}

		public int Progress
		{
			get
			{
				int result = 0;
				// A size of zero or less reports 0, which avoids dividing by zero.
				if (this.resourceSize > 0L)
				{
					// Integer division truncates, so 1023 of 1024 bytes gives 99, not 100.
					result = Convert.ToInt32(this.receiveSize * 100L / this.resourceSize);
				}
				return result;
			}
		}

		public string LastErrorMsg
		{
			get
			{
				return this.lastErrorMsg;
			}
		}

		public bool IsDelete
		{
			get
			{
				return this.isDelete;
			}
			set
			{
				this.isDelete = value;
			}
		}

		public bool IsSuccessed
		{
			get
			{
				// Success needs a known positive size and at least that many bytes received.
				return this.resourceSize > 0L && this.receiveSize >= this.resourceSize;
			}
		}

		public MultiThreadDownloadCompletedEventArgs()
		{
			this.filePath = string.Empty;
			this.lastErrorMsg = "";
		}

		private string filePath;

		private long resourceSize;

		private long receiveSize;

		private bool cancel;

		private bool isDelete;

		private string lastErrorMsg;
	}
}
