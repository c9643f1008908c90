/*
 * Computes a 16-bit CRC over bytes, most significant bit first. The constructor stores the start
 * value and builds a 256-entry lookup table from generator 4129 (0x1021). ComputeChecksumBytes
 * returns the result high byte first.
 */
using System.Linq;

namespace Dorrovan.SDK2
{
    /// <summary>
    /// CRC16-CCITT校验类
    /// </summary>
    class Crc16Ccitt
    {
        private ushort initialValue;
        private const ushort Poly = 4129;
        private ushort[] table = new ushort[256];

        public ushort ComputeChecksum(byte[] bytes)
        {
            var crc = this.initialValue;
            // For each input byte, the table index is the CRC's high byte XOR that byte; the CRC
            // is then shifted left 8 and XORed with the entry, and the cast keeps 16 bits.
            return bytes.Aggregate(crc, (current, t) => (ushort)((current << 8) ^ (this.table[((current >> 8) ^ (0xff & t))])));
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            var checksum = this.ComputeChecksum(bytes);
            return new[] { (byte)(checksum >> 8), (byte)(checksum & 0xff) };
        }

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            for (var i = 0; i < this.table.Length; i++)
            {
                ushort crc = 0;
                var c = (ushort)(i << 8);
                for (var j = 0; j < 8; j++)
                {
                    if (((crc ^ c) & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ Poly);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                    c <<= 1;
                }
                this.table[i] = crc;
            }
        }
    }
}
