/*
 * Computes a table-driven 16-bit CRC. The constructor fills a 256-entry table from the polynomial,
 * ComputeChecksum folds the input through it one byte at a time from the chosen start value, and
 * ComputeChecksumBytes splits the result into two bytes.
 */
using System.Linq;

namespace Dorrovan.SDK
{
    /// <summary>
    /// CRC16-CCITT校验类 (polynomial 0x1021, most significant bit first, no final XOR)
    /// </summary>
    class Crc16Ccitt
    {
        private ushort initialValue;
        /// <summary>
        /// The same value as 0x1021.
        /// </summary>
        private const ushort Poly = 4129;
        private ushort[] table = new ushort[256];

        public ushort ComputeChecksum(byte[] bytes)
        {
            // Each step shifts the register left one byte and XORs in the entry chosen by its old
            // high byte XOR the input byte.
            return bytes.Aggregate(this.initialValue, (current, t) => (ushort)((current << 8) ^ (this.table[((current >> 8) ^ (0xff & t))])));
        }

        /// <summary>
        /// High byte first.
        /// </summary>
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
                // Entry i is the register after byte i, placed in the top eight bits, goes through
                // eight shift steps.
                var c = (ushort)(i << 8);
                for (var j = 0; j < 8; j++)
                {
                    if (((crc ^ c) & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ Poly);
                    else
                        crc <<= 1;
                    c <<= 1;
                }
                this.table[i] = crc;
            }
        }
    }
}
