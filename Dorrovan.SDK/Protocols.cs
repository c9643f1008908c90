using System;
using System.IO;

namespace Dorrovan.SDK
{
    /// <summary>
    /// Builds the byte frames sent to the device and turns raw 8-bit greyscale frames into BMP
    /// streams.
    /// </summary>
    public static class Protocols
    {
        /// <summary>
        /// Width that Menu values are left-padded to with 0x7F.
        /// </summary>
        private const int InfoValueLength = 8;

        /// <summary>
        /// Tag (3) plus sub-tag (3).
        /// </summary>
        public static int FullTagLength
        {
            get { return 6; }
        }

        /// <summary>
        /// 生成一条命令: device address byte, the type name's first letter, CR, tag, value where the
        /// type carries one, ETX. There is no length byte.
        /// </summary>
        /// <param name="deviceaddress">设备地址</param>
        /// <param name="cmdStr">命令的类型标签</param>
        /// <param name="cmdval">命令值</param>
        /// <param name="type">类型描述</param>
        public static byte[] CreateCmd(byte deviceaddress, string cmdStr, string cmdval, CommendTypes type)
        {
            string beginCmdStr = ((char)deviceaddress).ToString() + type.ToString().Substring(0, 1).ToUpper() + '\r';
            switch (type)
            {
                case CommendTypes.Menu:
                    // '\x7f' (DEL) marks a digit that has no effect.
                    cmdval = cmdval.PadLeft(InfoValueLength, '\x7f');
                    break;
                case CommendTypes.Download:
                    // Only the value's length goes out, as four upper-case hex digits; the value
                    // itself follows after the device's ACK.
                    cmdval = cmdval.Length.ToString("X4");
                    break;
                case CommendTypes.T:
                case CommendTypes.WCommand:
                    break;
                default:
                    cmdval = string.Empty;
                    break;
            }
            return CommonUtils.Getbytes(beginCmdStr + cmdStr + cmdval + (char)0x03);
        }

        /// <summary>
        /// 8-bit greyscale BMP: file header, info header, 256-entry grey palette, then rows
        /// bottom-up, each padded to a multiple of 4 bytes. originalImageData holds width*height
        /// bytes, top row first. The stream is left positioned after the pixels.
        /// </summary>
        public static MemoryStream RawToBmp(byte[] originalImageData, int originalWidth, int originalHeight)
        {
            int stride = (originalWidth * 8 + 31) / 32 * 4;
            int pixelOffset = 14 + 40 + 1024;
            var memoryStream = new MemoryStream();
            var writer = new BinaryWriter(memoryStream);
            // BITMAPFILEHEADER
            writer.Write((byte)0x42);
            writer.Write((byte)0x4d);
            writer.Write(pixelOffset + originalWidth * originalHeight);
            writer.Write(0);
            writer.Write(pixelOffset);
            // BITMAPINFOHEADER: positive height (bottom-up), one plane, 8 bits, no compression
            writer.Write(40);
            writer.Write(originalWidth);
            writer.Write(originalHeight);
            writer.Write((short)1);
            writer.Write((short)8);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0x4e20);
            writer.Write(0x4e20);
            writer.Write(0);
            writer.Write(0);
            for (int i = 0; i < 256; i++)
                writer.Write(new byte[] { (byte)i, (byte)i, (byte)i, 0 });
            byte[] imageNewData = new byte[stride * originalHeight];
            for (int i = originalHeight - 1; i >= 0; i--)
                Array.Copy(originalImageData, i * originalWidth, imageNewData, (originalHeight - i - 1) * stride, originalWidth);
            writer.Write(imageNewData);
            writer.Flush();
            return memoryStream;
        }
    }
}
