namespace WebSocket4Net.Protocol
{
	/// <summary>
	/// The bytes of one WebSocket frame as they arrive, with the header fields read from them
	/// (RFC 6455: FIN and opcode in byte 0, mask bit and 7-bit length in byte 1, then 2 or 8 bytes
	/// of length when that is 126 or 127, then the 4-byte mask key, then the payload).
	/// </summary>
	public class WebSocketDataFrame
	{
		private ArraySegmentList innerData;

		private long actualPayloadLength = -1;

		public WebSocketDataFrame(ArraySegmentList data)
		{
			this.innerData = data;
		}

		public ArraySegmentList InnerData
		{
			get
			{
				return this.innerData;
			}
		}

		public bool FIN
		{
			get
			{
				return (this.innerData[0] & 0x80) == 0x80;
			}
		}

		public sbyte OpCode
		{
			get
			{
				return (sbyte)(this.innerData[0] & 0x0F);
			}
		}

		public bool HasMask
		{
			get
			{
				return (this.innerData[1] & 0x80) == 0x80;
			}
		}

		public sbyte PayloadLenght
		{
			get
			{
				return (sbyte)(this.innerData[1] & 0x7F);
			}
		}

		/// <summary>
		/// The payload length: the 7-bit length, or the 16-bit or 64-bit big-endian length that
		/// follows it when it is 126 or 127. Read once the extended length bytes are there.
		/// </summary>
		public long ActualPayloadLength
		{
			get
			{
				if (this.actualPayloadLength >= 0)
				{
					return this.actualPayloadLength;
				}
				int payloadLength = this.PayloadLenght;
				if (payloadLength < 126)
				{
					this.actualPayloadLength = payloadLength;
				}
				else if (payloadLength == 126)
				{
					this.actualPayloadLength = this.innerData[2] * 256 + this.innerData[3];
				}
				else
				{
					long length = 0;
					for (int i = 2; i < 10; i++)
					{
						length = length * 256 + this.innerData[i];
					}
					this.actualPayloadLength = length;
				}
				return this.actualPayloadLength;
			}
		}

		public byte[] MaskKey { get; set; }

		public int Length
		{
			get
			{
				return this.innerData.Count;
			}
		}
	}
}
