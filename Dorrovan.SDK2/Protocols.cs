/*
 * Builds the command frames sent to a device and turns a raw 8-bit grey pixel buffer into an
 * in-memory BMP file. Each command builder begins with a lead byte, which is the device address,
 * STX, or ACK/NAK. The command letter is the first character of the CommandTypes name. CreateCmd
 * (for every type except Get) and CreateAnswerCmd put a length header from GetCmdHexLength before
 * the body. RawToBmp joins the file header, info header and grey palette from the private helpers,
 * rewrites the palette, then writes the rows bottom-up at the pixel offset it reads back from the
 * header.
 */
using System;
using System.Text;
using System.IO;

namespace Dorrovan.SDK2
{
    public static class Protocols
    {
        #region 常量

       

        /// <summary>
        /// Largest body length GetCmdHexLength accepts; a longer body throws.
        /// </summary>
        private const int CmdMaxlength = 1022;

        /// <summary>
        /// ASCII ETX (0x03), appended by CreateLCmd and CreateCmd as the last character of each
        /// command body.
        /// </summary>
        public static string InfoSuffix
        {
            get
            {
                return string.Format("{0}", (char)0x03);
            }
        }
        /// <summary>
        /// ASCII ACK (0x06), the lead byte of a positive reply built by CreateAnswerCmd.
        /// </summary>
        public static string GoodCommand
        {
            get
            {
                return string.Format("{0}", (char)0X06);
            }
        }

        /// <summary>
        /// ASCII NAK (0x15), the lead byte of a negative reply built by CreateAnswerCmd.
        /// </summary>
        public static string BadParameters
        {
            get { return string.Format("{0}", (char)0X15); }
        }

        /// <summary>
        /// Width to which CreateLCmd left-pads Menu values with 0x7F.
        /// </summary>
        public static int InfoValueLength
        {
            get { return 8; }
        }

        /// <summary>
        /// Tag plus sub-tag, 3 + 3 = 6 characters.
        /// </summary>
        public static int FullTagLength
        {
            get
            {
                return TagLength + SubTagLength;
            }
        }

        private static int TagLength
        {
            get { return 3; }
        }

        private static int SubTagLength
        {
            get { return 3; }
        }
        #endregion

        /// <summary>
        /// Expects originalImageData to hold width × height bytes, one grey level per pixel, with
        /// rows running from the top. Returns an 8-bit BMP in a MemoryStream left positioned at its
        /// end, after the pixel data, so a reader must rewind it first.
        /// </summary>
        public static MemoryStream RawToBmp(byte[] originalImageData, int originalWidth, int originalHeight)
        {
            MemoryStream memoryStream = new MemoryStream();
            byte[] emptyData = new byte[originalWidth * originalHeight];
            byte[] table = AddBmpImageInfosHeaderTable(originalWidth, originalHeight);
            byte[] image = AddBmpImageInfosHeader(originalWidth, originalHeight);
            // Pixel offset is 14 + 40 + 1024 = 1078; rows are padded to 4 bytes, e.g. 100x50 gives a
            // file size of 5000 + 1078 = 6078 and 101x50 104 × 50 + 1078 = 6278.
            byte[] head = AddBmpImageHeader((originalWidth * 8 + 31) / 32 * 4 * originalHeight, image.Length + table.Length);
            memoryStream.Write(head, 0, head.Length);
            memoryStream.Write(image, 0, image.Length);
            memoryStream.Write(table, 0, table.Length);
            memoryStream.Write(emptyData, 0, emptyData.Length);
            memoryStream.Flush();
            //BMP 33-64位表示每行的字节数，但是为4的倍数，所以每行凑位补0
            int bufferSpace = (originalWidth * 8 + 31) / 32 * 4 - originalWidth;
            int bufferLength = (originalWidth * 8 + 31) / 32 * 4 * originalHeight;
            // Reads back the offset stored at bytes 10..13 by AddBmpImageHeader, which is 1078
            // because the palette always has 256 entries.
            int pStart = ReadData(memoryStream, 10, 4);
            int offset = 54;//调色板开始的偏移量
            int len = pStart;
            // Rewrites the 256 palette entries between offsets 54 and 1078 as a grey ramp 0..255
            // with the fourth byte 0x00, replacing the 0xFF that AddBmpImageInfosHeaderTable put
            // there; color reaches 255 exactly at the last entry.
            byte color = 0x00;    
            for (int i = offset; i < len; i = i + 4)//从54偏移量处 开始赋值调色板颜色数据
            {
                byte[] paletteData = new byte[4];
                paletteData[0] = color;
                paletteData[1] = color;
                paletteData[2] = color;
                paletteData[3] = 0x00;
                color++;
                memoryStream.Position = i;
                memoryStream.Write(paletteData, 0, 4);
            }
            // Flips the rows because BMP stores the bottom row first: source row i lands in row
            // height-1-i, using the padded width as the stride. For 101 × 2 the stride is 104, so
            // source row 1 goes to bytes 0..100 and row 0 to 104..204, and the padding bytes stay
            // zero.
            byte[] imageNewData = new byte[bufferLength];
            int endCount = originalWidth + bufferSpace;
            for (int i = originalHeight - 1; i >= 0; i--)//获取文件的字节数组
            {
                int newIndex = originalHeight - i - 1;
                for (int j = 0; j < originalWidth; j++)
                {
                    imageNewData[newIndex * endCount + j] = originalImageData[i * originalWidth + j];
                }
            }
            // Writing bufferLength bytes at 1078 can extend the stream past the width × height
            // placeholder when rows are padded.
            memoryStream.Position = pStart;//找到像素数据开始位，并写入数据
            memoryStream.Write(imageNewData, 0, bufferLength);
            memoryStream.Flush();
            return memoryStream;
        }

        #region 命令组包

        /// <summary>
        /// 生成一条命令
        /// </summary>
        /// <param name="deviceaddress">设备id</param>
        /// <param name="cmdStr">命令的类型标签</param>
        /// <param name="cmdval">命令值</param>
        /// <param name="type">类型描述</param>
        /// <returns></returns>
        [Obsolete("This property is obsolete. Use NewProperty instead.", false)]
        public static Byte[] CreateLCmd(Byte deviceaddress, string cmdStr, string cmdval, CommandTypes type)
        {
            // The frame is the address character, the command letter, CR, the tag, an optional
            // value and ETX, with no length field. The letter is the first character of the enum
            // name: M, R, G, C, D or T.
            string infoSuffix = InfoSuffix;
            string beginCmdStr;
            string fillingOf = "";//cmdval不足指定长度时的填充方向
            string cmdChar = type.ToString().Substring(0, 1).ToUpper();
            // The address byte becomes the character of the same code, which Getbytes turns back.
            beginCmdStr = CommonUtils.BytesToCharString(new Byte[] { deviceaddress }, 0, 1) + cmdChar + '\r';
            switch (type)
            {
                case CommandTypes.Menu:
                    // Menu values shorter than 8 characters are left-padded with 0x7F, so "12"
                    // becomes six 0x7F characters followed by "12". Values of 8 or more characters
                    // pass unchanged.
                    for (int i = 0; i < (InfoValueLength - cmdval.Length); i++)
                    {
                        fillingOf += '\x7f';
                    }
                    cmdval = fillingOf + cmdval;
                    break;
                case CommandTypes.Download:
                    // Download sends only the value's length, as four uppercase hex digits; a
                    // 300-character value gives "012C".
                    cmdval = cmdval.Length.ToString("x4").ToUpper();
                    break;
            }
            //部分的命令以两个字符为一组(高字符在前，低字符在后) '\x7f'表示 DEL,代表某一位不起作用
            if (type == CommandTypes.Menu ||
                type == CommandTypes.Download ||
                type == CommandTypes.T)
            {
                cmdStr = beginCmdStr + cmdStr + cmdval + infoSuffix;
            }
            else
            {
                // Read, Get and Control frames carry only the tag.
                cmdStr = beginCmdStr + cmdStr + infoSuffix;
            }
            return CommonUtils.Getbytes(cmdStr);
        }

        /// <summary>
        /// Builds STX, the command letter and CR, then, for every type except Get, a length header
        /// for the body (tag, value where kept, ETX). For example, Read with tag "ABCDEF" has a
        /// 7-character body, giving 02 'R' 0D 07 'A'..'F' 03.
        /// </summary>
        public static Byte[] CreateCmd(Byte deviceaddress, string cmdStr, string cmdval, CommandTypes type)
        {
            string infoSuffix = InfoSuffix;
            string beginCmdStr;
            string cmdChar = type.ToString().Substring(0, 1).ToUpper();
            beginCmdStr = (char)0X02 + cmdChar + '\r';
            switch (type)
            {
                case CommandTypes.Menu:
                case CommandTypes.Control:
                case CommandTypes.T:
                    // Only Menu, Control and T carry cmdval; every other type drops it.
                    cmdStr = cmdStr + cmdval + infoSuffix;
                    break;
                case CommandTypes.Read:
                    cmdStr = cmdStr + infoSuffix;
                    break;
                case CommandTypes.Get:
                    // Get returns here, so its frame has no length header.
                    cmdStr = beginCmdStr + cmdStr + infoSuffix;
                    return CommonUtils.Getbytes(cmdStr);
                default:
                    cmdStr = cmdStr + infoSuffix;
                    break;
            }

            // The length counts body characters including ETX. It must be 2..1022 or
            // GetCmdHexLength throws, and a body over 127 characters gets the three-byte header.
            Byte[] length = GetCmdHexLength(cmdStr.Length);
            cmdStr = beginCmdStr + CommonUtils.BytesToCharString(length, 0, length.Length) + cmdStr;
            return CommonUtils.Getbytes(cmdStr);
        }
        /// <summary>
        /// 生成回显命令
        /// </summary>
        /// <param name="isOk">正确or错误回显</param>
        /// <param name="state">命令组标识</param>
        /// <param name="content">命令内容</param>
        /// <param name="type"></param>
        /// <returns>回显命令</returns>
        public static Byte[] CreateAnswerCmd(bool isOk, int state, String content, CommandTypes type)
        {
            // The body is the first character of state's decimal text, then the command letter,
            // content and CR. State 12 gives "1" and a negative state gives "-". The lead byte is
            // ACK or NAK, and the length header counts only the body.
            string rawStr = state.ToString().Substring(0, 1) + type.ToString().Substring(0, 1).ToUpper() + content + '\r';
            byte[] length = GetCmdHexLength(rawStr.Length);
            rawStr = (isOk ? GoodCommand : BadParameters) + CommonUtils.BytesToCharString(length, 0, length.Length) + rawStr;
            return CommonUtils.Getbytes(rawStr);
        }

        /// <summary>
        /// 获取命令组的长度
        /// </summary>
        /// <param name="cmdStrlen">待计算的命令</param>
        /// <returns>字节头</returns>
        public static Byte[] GetCmdHexLength(int cmdStrlen)
        {
            // Accepts 2..1022; a value outside either bound throws ArgumentOutOfRangeException.
            if (cmdStrlen < 2)
                throw new ArgumentOutOfRangeException("args length too low,length:" + cmdStrlen.ToString());
            if (cmdStrlen > CmdMaxlength)
                throw new ArgumentOutOfRangeException("args length too high,length:" + cmdStrlen.ToString());
            Byte[] back;

            //cmdStrlen 小于等于 7f时(telnet字符的最大值) 说明只需要一个字节头
            if (cmdStrlen <= 127)
            {
                back = new byte[1];
                back[0] = (Byte)cmdStrlen;
            }
            else//需要三个字节头 第一个字节标识(0x82) 后两个表示长度
            {
                // Lengths 128..1022 become 0x82 followed by the length high byte first, so 300
                // gives 82 01 2C.
                back = new Byte[3];
                back[0] = 0x82;
                back[1] = (Byte)(cmdStrlen >> 8);
                back[2] = (Byte)(cmdStrlen);
            }
            return back;
        }


        #endregion


        #region Bmp文件格式扩展

        /// <summary>
        /// Builds the 14-byte file header: "BM", the total file size (size plus all headers), four
        /// zero reserved bytes and the pixel-data offset, all little-endian. lenH is the info
        /// header plus the palette, so the offset is lenH + 14.
        /// </summary>
        private static byte[] AddBmpImageHeader(int size, int lenH)
        {
            byte[] header = new byte[14];
            int curSize = lenH + header.Length;
            size += curSize;
            header[0] = 0x42;
            header[1] = 0x4d;
            header[2] = (byte)(size);
            header[3] = (byte)(size >> 8);
            header[4] = (byte)(size >> 16);
            header[5] = (byte)(size >> 24);
            header[6] = 0x00;
            header[7] = 0x00;
            header[8] = 0x00;
            header[9] = 0x00;
            header[10] = (byte)(curSize);
            header[11] = (byte)(curSize >> 8);
            header[12] = (byte)(curSize >> 16);
            header[13] = (byte)(curSize >> 24);
            return header;
        }

        /// <summary>
        /// Reverses the row order. i starts at the last byte and steps back one row at a time, and
        /// each row is copied left to right. With width 3 and 6 bytes, i = 5 copies bytes 3..5,
        /// then i = 2 copies bytes 0..2. Assumes imgBuf holds width × height bytes.
        /// </summary>
        private static byte[] addBMP_8(byte[] imgBuf, int width, int height)
        {
            int iLen = imgBuf.Length;
            byte[] newImg = new byte[width * height];
            int count = 0;
            for (int i = iLen - 1; i >= (width - 1); i -= width)
            {
                int bufferS = i;
                for (int j = i - width + 1; j <= bufferS; j++)
                {
                    newImg[count] = imgBuf[j];
                    count++;
                }
            }
            return newImg;
        }

        /// <summary>
        /// 图像数据信息
        /// </summary>
        /// <param name="width">图像宽度</param>
        /// <param name="height">图像高度</param>
        /// <returns></returns>
        private static byte[] AddBmpImageInfosHeader(int width, int height)
        {
            // The 40-byte info header holds: size 40; width and height, with a positive height so
            // rows are stored bottom-up; one plane; 8 bits per pixel; no compression; image size
            // 0; both resolution fields 0x4E20; and zero palette counts, which select the full 256
            // entries.
            byte[] header = new byte[40];
            int infoSize = header.Length;
            header[0] = (byte)(infoSize);
            header[1] = (byte)(infoSize >> 8);
            header[2] = (byte)(infoSize >> 16);
            header[3] = (byte)(infoSize >> 24);

            header[4] = (byte)(width);
            header[5] = (byte)(width >> 8);
            header[6] = (byte)(width >> 16);
            header[7] = (byte)(width >> 24);

            header[8] = (byte)(height);
            header[9] = (byte)(height >> 8);
            header[10] = (byte)(height >> 16);
            header[11] = (byte)(height >> 24);

            header[12] = 0x01;
            header[13] = 0x00;

            header[14] = 8;
            header[15] = 0x00;

            header[16] = 0x00;
            header[17] = 0x00;
            header[18] = 0x00;
            header[19] = 0x00;

            header[20] = 0x00;
            header[21] = 0x00;
            header[22] = 0x00;
            header[23] = 0x00;

            header[24] = 0x20;
            header[25] = 78;
            header[26] = 0x00;
            header[27] = 0x00;

            header[28] = 0x20;
            header[29] = 78;
            header[30] = 0x00;
            header[31] = 0x00;

            header[32] = 0x00;
            header[33] = 0x00;
            header[34] = 0x00;
            header[35] = 0x00;

            header[36] = 0x00;
            header[37] = 0x00;
            header[38] = 0x00;
            header[39] = 0x00;

            return header;
        }

        /// <summary>
        /// 添加图像的调色板数据
        /// </summary>
        /// <param name="width">图像宽度</param>
        /// <param name="height">图像高度</param>
        /// <returns></returns>
        private static byte[] AddBmpImageInfosHeaderTable(int width, int height)
        {
            // Each of the 256 entries has blue, green and red equal to its index and a fourth byte
            // of 0xFF.
            byte[] emptyImage = new byte[256 * 4];
            //每四位代表一个颜色
            for (int i = 0; i < 256; i++)
            {
                emptyImage[4 * i] = (byte)(i);
                emptyImage[1 + 4 * i] = (byte)(i);
                emptyImage[2 + 4 * i] = (byte)(i);
                emptyImage[3 + 4 * i] = 0xff;
            }
            return emptyImage;
        }

        /// <summary>
        /// Reads length bytes at startPosition and decodes the first four with BitConverter.ToInt32
        /// in the machine's byte order, so length must be at least 4. The stream is left just past
        /// the bytes read.
        /// </summary>
        private static int ReadData(MemoryStream curStream, int startPosition, int length)
        {
            byte[] getBytes = new byte[length];
            curStream.Position = startPosition;
            curStream.Read(getBytes, 0, length);
            return BitConverter.ToInt32(getBytes, 0);
        }

        #endregion
    }
}
