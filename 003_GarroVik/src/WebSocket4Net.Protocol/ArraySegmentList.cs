using System;
using System.Collections.Generic;

namespace WebSocket4Net.Protocol
{
	/// <summary>
	/// The bytes received for a WebSocket frame, added piece by piece as they arrive.
	/// </summary>
	public class ArraySegmentList
	{
		private readonly List<byte> data = new List<byte>();

		public int Count
		{
			get
			{
				return this.data.Count;
			}
		}

		public byte this[int index]
		{
			get
			{
				return this.data[index];
			}
		}

		public void AddSegment(byte[] array, int offset, int length)
		{
			this.data.AddRange(new ArraySegment<byte>(array, offset, length));
		}

		/// <summary>
		/// Copies length bytes from startIndex, e.g. the 4-byte mask key.
		/// </summary>
		public byte[] ToArrayData(int startIndex, int length)
		{
			return this.data.GetRange(startIndex, length).ToArray();
		}
	}
}
