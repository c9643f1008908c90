namespace Dorrovan.SDK2
{
    /// <summary>
    /// The upper-cased first letter of each name is the command character sent (M, R, G, C, D, T),
    /// so renaming a member changes the frames.
    /// </summary>
    public enum CommandTypes
    {
        /// <summary>
        /// menu settings
        /// </summary>
        Menu,
        /// <summary>
        /// Read
        /// </summary>
        Read,
        /// <summary>
        /// Get
        /// </summary>
        Get,
        /// <summary>
        /// Device Control Command
        /// </summary>
        Control,
        /// <summary>
        /// Firmware Download Command
        /// </summary>
        Download,
        /// <summary>
        /// /T验证命令
        /// </summary>
        T
    }

    /// <summary>
    /// The transfer code passes only Zeros to Crc16Ccitt.
    /// </summary>
    internal enum InitialCrcValue
    {
        /// <summary>
        /// Initial CRC value "0"
        /// </summary>
        Zeros,
        /// <summary>
        /// Initial CRC value "0xffff" - used for ZMODEM in protocol but not here
        /// </summary>
        NonZero1 = 0xffff,
        /// <summary>
        /// Initial CRC value "0x1D0F" - Always used for Ymodem
        /// </summary>
        NonZero2 = 0x1d0f,
    }
}
