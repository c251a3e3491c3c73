namespace GarroVik.Qiniu
{
    /// <summary>
    /// The CRC32 (IEEE 802.3, reflected polynomial 0xEDB88320) that the upload server returns for
    /// each block, so that a block can be checked against the bytes that were sent.
    /// </summary>
    public static class CRC32
    {
        private const uint Polynomial = 0xEDB88320;

        private static readonly uint[] table = makeTable();

        private static uint[] makeTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? Polynomial ^ (c >> 1) : c >> 1;
                }
                t[i] = c;
            }
            return t;
        }

        /// <summary>
        /// The checksum of the first length bytes of data.
        /// </summary>
        public static uint CheckSumBytes(byte[] data, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < length; i++)
            {
                crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
