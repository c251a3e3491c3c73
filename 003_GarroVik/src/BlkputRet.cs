/*
 * Holds nine values: two longs, two bools, an int, three strings and a uint. Each is exposed
 * through a plain get/set property with no checks, so negatives or nulls are stored as given and
 * no field is kept consistent with another.
 */
using System;

namespace GarroVik
{
	/// <summary>
	/// A new instance starts with all numbers at zero, both flags false and all three strings null,
	/// because no constructor or initializer sets them.
	/// </summary>
	public class BlkputRet
	{
		private long offset;


		private long length;


		private bool isSent;


		private int index;


		private bool ok;


		private string ctx;


		private string checkSum;


		private uint crc32;


		private string eTag;


		public long Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}


		public long Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}


		public bool IsSent
		{
			get
			{
				return isSent;
			}
			set
			{
				isSent = value;
			}
		}


		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}


		public bool OK
		{
			get
			{
				return ok;
			}
			set
			{
				ok = value;
			}
		}


		public string Ctx
		{
			get
			{
				return ctx;
			}
			set
			{
				ctx = value;
			}
		}


		public string CheckSum
		{
			get
			{
				return checkSum;
			}
			set
			{
				checkSum = value;
			}
		}


		public uint Crc32
		{
			get
			{
				return crc32;
			}
			set
			{
				crc32 = value;
			}
		}


		public string ETag
		{
			get
			{
				return eTag;
			}
			set
			{
				eTag = value;
			}
		}
	}
}
