/*
 * Drives one device over a SerialPort: raw writes, several read helpers with timeouts and end
 * tags, an image reader, a reader for a batch of failed images, and a YMODEM file upload. Replies
 * open with ACK (6) or NAK (21); images then carry an 8-digit ASCII width/height header and
 * width×height pixel bytes. Most read helpers set the port's ReadTimeout before they read, because
 * the value left by the previous call stays in force. FileTran must run before YmodemTransmit,
 * since it sets isWaitCrc. Codes follow one pattern: 1 success, 0 device refused, -1 timeout or
 * bad format, -2 port exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.IO;
using System.Drawing;

namespace Dorrovan.SDK
{
    /// <summary>
    /// Owns the serial port handed to the constructor and funnels every read and write through it,
    /// translating port exceptions into integer codes.
    /// </summary>
    class SerSystem
    {
        /// <summary>
        /// A nested type, so inside this class ConnectType means this enum. The constructor sets
        /// SerialPort, and BytesToRead returns -1 for any other value.
        /// </summary>
        public enum ConnectType { None, SerialPort, TcpSocket, Tcpclient }
        /// <summary>
        /// Shared by every method; Close closes it, after which reads and writes land in their
        /// catch paths.
        /// </summary>
        SerialPort _serialPort = null;
        /// <summary>
        /// Set by FileTran when the device's first byte is ACK rather than 'C'; YmodemTransmit then
        /// waits for a 'C' before sending the header packet.
        /// </summary>
        bool isWaitCrc;
        /// <summary>
        /// 连接类型 
        /// </summary>
        public ConnectType ConnectT { get; protected set; }

        /// <summary>
        /// 默认操作仪器的时间
        /// </summary>
        public int DefaultTimeout { get; set; }

        /// <summary>
        /// 初始化串口类改串口类
        /// </summary>
        /// <param name="serialPort">Serialport</param>
        public SerSystem(SerialPort serialPort)
        {
            // DefaultTimeout of 1000 ms is what read helpers substitute when handed a negative
            // timeout.
            this._serialPort = serialPort;
            this.ConnectT = ConnectType.SerialPort;
            this.DefaultTimeout = 1000;
        }

        /// <summary>
        /// 清空serialport的读缓冲区
        /// </summary>
        internal void DiscordInbuffer()
        {
            // Drops stale bytes so the next reply is not mixed with leftovers; the Readbytes
            // summaries ask for this before calling them.
            _serialPort.DiscardInBuffer();
        }

        /// <summary>
        /// Returns 1 with width, height and a rewound imagestream, 0 when the device answers NAK,
        /// and -1 for any timeout, bad header or exception.
        /// </summary>
        public int ImageRead(ref int width, ref int height, ref MemoryStream imagestream)
        {
            int length = 0;
            try
            {
                // Waits up to 1000 polls of 5 ms (about 5 s) for the first byte; on the last poll
                // (i = 999) it gives up with -1.
                if (this.BytesToRead() < 1)
                {
                    for (int i = 0; i < 1000; i++)
                    {
                        if (this.BytesToRead() > 0)
                            break;
                        System.Threading.Thread.Sleep(5);
                        if (i == (1000 - 1))
                            return -1;
                    }

                }
                Byte[] reply = new byte[1];
                // Only reply[0] is inspected; a failed read returns -2 and leaves the byte at 0,
                // which ends in the final -1 branch.
                this.Readbytes(reply, 500);
                // 6 is ACK: the header and pixel data follow.
                if (reply[0] == 6)
                {
                    // The whole 8-byte header must already be buffered; if fewer bytes have
                    // arrived the method returns -1 at once instead of waiting.
                    if (this.BytesToRead() >= 8)
                    {
                        reply = new byte[8];
                        if (this.Readbytes(reply, 500) == 8)
                        {
                            // The header is two 4-digit ASCII numbers: "06400480" gives width 640,
                            // height 480, so length = 307200.
                            string strImageDimensions = Encoding.ASCII.GetString(reply);
                            int dimension = 0;
                            // Each dimension must parse and lie in 1..2999; anything else returns
                            // -1.
                            if (int.TryParse(strImageDimensions.Substring(0, 4), out dimension) && dimension > 0 && dimension < 3000)
                            {
                                width = dimension;
                                if (int.TryParse(strImageDimensions.Substring(4, 4), out dimension) && dimension > 0 && dimension < 3000)
                                {
                                    height = dimension;
                                    length = width * height;
                                }
                                else
                                    return -1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                        return -1;
                    // Replaces whatever stream the caller passed in; the caller's reference now
                    // points at this new stream.
                    imagestream = new System.IO.MemoryStream();
                    // Collects at least length + 1 bytes. Reads come in chunks of up to 2048, so
                    // the stream can end up holding more than that: with length 307200 the loop
                    // stops at the first chunk that pushes it past 307200.
                    while (imagestream.Length < length + 1)
                    {
                        if (this.BytesToRead() < 1)
                        {
                            for (int i = 0; i < 1000; i++)
                            {
                                if (this.BytesToRead() > 0)
                                    break;
                                System.Threading.Thread.Sleep(5);
                                if (i == (1000 - 1))
                                    return -1;
                            }
                        }
                        byte[] chunk = new byte[2048];
                        // A -2 from Readbytes makes Write throw on the negative count, and the
                        // outer catch turns that into -1.
                        int value = this.Readbytes(chunk, 500);
                        imagestream.Write(chunk, 0, value);
                        if (imagestream.Length > length)
                        {
                            // Rewound so the caller reads the image from its first byte.
                            imagestream.Position = 0;
                            break;
                        }

                    }
                    return 1;
                }
                else if (reply[0] == 21)
                {
                    // After NAK the device sends two more bytes; they are read and dropped so they
                    // do not spill into the next reply.
                    reply = new byte[2];
                    this.Readbytes(reply, 500);
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// 关闭仪器通讯 SDK可忽略
        /// </summary>
        public void Close()
        {
            // Closes the underlying port; the instance cannot be used for I/O afterwards.
            _serialPort.Close();
        }

        /// <summary>
        /// 更改仪器参数
        /// </summary>
        /// <param name="cmdstr">命令字符串 TRABAD  TRAD&S TRAPAR</param>
        /// <param name="ConnectParameters">传参</param>
        public void ChangeComPara(string cmdstr, Connector ConnectParameters)
        {
            // Changes only the local port settings to match the command just named; any other
            // command string leaves the port untouched.
            switch (cmdstr)
            {
                case "TRABAD":
                    _serialPort.BaudRate = ConnectParameters.BaudRate;
                    break;
                case "TRAD&S":
                    _serialPort.DataBits = ConnectParameters.DataBits;
                    _serialPort.StopBits = ConnectParameters.StopBits;
                    break;
                case "TRAPAR":
                    _serialPort.Parity = ConnectParameters.Parity;
                    break;
            }
        }

        /// <summary>
        /// Tolerates a null handler, so callers may pass null when they want no progress reports.
        /// </summary>
        private void RaiseProcessIncreased(InfoSystem.ProcessIncreasedEventHandle ProcessIncreased, int nValue)
        {
            if (ProcessIncreased != null)
                ProcessIncreased(this, new Dorrovan.SDK.ProcessIncreasedEventArgs(nValue));
        }

        /// <summary>
        /// Waits for the device to signal it is ready, then checks the file and hands it to
        /// YmodemTransmit. 'C' means send at once; ACK means a 'C' will follow later. Any other
        /// first byte fails with a format error.
        /// </summary>
        public bool FileTran(string path, InfoSystem.ProcessIncreasedEventHandle ProcessIncreased, ref string info)
        {
            const int ACK = 6;       //acknowledge
            const int C = 0x43;      //capital letter C
            // The wcnt == 499 test comes before the poll, so at most 499 polls of 10 ms (about 5
            // s) are made.
            for (int wcnt = 0; wcnt < 500; wcnt++)
            {
                if (wcnt == 499)
                {
                    info = "FileTran timeout";
                    return false;
                }

                if (this.BytesToRead() > 0)
                {
                    // -1 selects DefaultTimeout; a TimeoutException here is not caught and reaches
                    // the caller.
                    int read = this.ReadByte(-1);
                    if (read == ACK || read == C)
                    {
                        // Records whether the extra 'C' must still be awaited before the header
                        // packet.
                        isWaitCrc = (ACK == read);
                        break;
                    }
                    else
                    {
                        info = "FileTran format Error";
                        return false;
                    }
                }
                else System.Threading.Thread.Sleep(10);
            }

            // From here on the stream is closed on every return path, by this method or by
            // YmodemTransmit's finally.
            FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // Files of 500 bytes or less are rejected here; YmodemTransmit applies its own 1 KB
            // minimum afterwards.
            if (fileStream.Length <= 500)
            {
                fileStream.Close();
                info = "Rom Size too small!";
                return false;
            }
            // A name ending in TAR.GZ, in any case, selects 1024-byte packets; everything else
            // goes in 128-byte packets.
            bool isquick = path.ToUpper().EndsWith("TAR.GZ");

            return YmodemTransmit(path, isquick, fileStream, ProcessIncreased, ref info);
        }

        /// <summary>
        /// Sends header packet 0 (name and size), waits for ACK and then 'C', sends numbered data
        /// packets that must each be ACKed, sends EOT and waits for its ACK, then sends an empty
        /// packet 0. Progress goes 0, 10, 10 to 80 while the data is sent, then 90. Returns false
        /// with info set on any refusal or timeout.
        /// </summary>
        bool YmodemTransmit(string path, bool isquick, FileStream fileStream, InfoSystem.ProcessIncreasedEventHandle ProcessIncreased, ref string info)
        {
            // Progress values are percentages handed to the caller's handler.
            RaiseProcessIncreased(ProcessIncreased, 0);
            DateTime dtbegintime = DateTime.Now;
            byte stx;                           //128 or 1024 Byte packets(SOH=0x01, STX = 0x02); /* Start of 128-byte or 1KB-byte datablock */
            const byte EOT = 4;      //end of transmission 
            const byte ACK = 6;      //acknowledge
            const byte C = 0x43;     //capital letter C
            int packetSize;

            // STX (2) marks a 1024-byte block and SOH (1) a 128-byte block; the receiver uses this
            // first byte to know the block length.
            if (isquick == true)
            {
                packetSize = 1024;
                stx = 2;    //STX
            }
            else
            {
                packetSize = 128;
                stx = 1;    //SOH

            }

            int packetNum = 0;
            int invertedPacketNum = 255;
            byte[] data = new byte[packetSize];                                //Data of the file in bytes

            //CRC values for data
            byte[] crc = new byte[2];

            //Total file size
            int fileSize = (int)fileStream.Length;
            // Accepted sizes are 1 KB to 40 MB inclusive, which also keeps the int cast of Length
            // and the progress arithmetic within range.
            if (fileSize > 40 * 1024 * 1024)
            {
                fileStream.Close();
                info = "Rom Size>40M，unsupport";
                return false;
            }
            if (fileSize < 1024)
            {
                fileStream.Close();
                info = "Rom Size<1K，unsupport";
                return false;
            }
            int totalSendCount = 0;
            // Ceiling division. 3000 bytes in 128-byte packets gives 23 full packets plus 1 for
            // the 56-byte remainder, so 24; in 1024-byte packets it gives 3.
            int totalNeedSendCount = (fileSize / packetSize) + ((fileSize % packetSize == 0) ? 0 : 1);
            try
            {
                // Clears earlier handshake bytes so the reads below see only the device's next
                // answer.
                this._serialPort.DiscardInBuffer();
                if (isWaitCrc)
                {
                    // Waits up to 12 s. A timeout throws and is reported as "Timeout"; the message
                    // below appears only when some other byte arrives.
                    int read = this.ReadByte(12 * 1000);
                    if (read != C)
                    {
                        info = "Not Receive 'C' in 12s,Can't begin the transfer.";
                        return false;
                    }
                }

                // The header packet is number 0 with inverted number 255.
                SendYmodemInitialPacket(stx, packetNum, invertedPacketNum, data, packetSize, path, fileStream, crc, 2);
                // The header must be ACKed within 1 s.
                if (ReadByte(1 * 1000) != ACK)
                {
                    info = "send the initial packet,not receive ACK";
                    return false;
                }

                RaiseProcessIncreased(ProcessIncreased, 10);

                // After ACKing the header the device must ask for data with 'C' within 10 s.
                if (ReadByte(10 * 1000) != C)
                {
                    info = "send the initial packet,receive ACK,not receive 'C'";
                    return false;
                }
                //Loop while there is still data
                int bytesRead;
                // Ends after a short read. When the file size is an exact multiple of packetSize,
                // one more pass reads 0 bytes and leaves through the break.
                do
                {
                    //Try to read as many bytes from the file as we can, up to the packet size
                    bytesRead = fileStream.Read(data, 0, packetSize);

                    //We are done (reached end of file in last loop)
                    if (bytesRead == 0)
                        break;


                    //If we read less bytes than the maximum packet size, set all remaining bytes to zero (padding)
                    if (bytesRead != packetSize)
                        for (int i = bytesRead; i < packetSize; i++)
                            data[i] = 0;

                    //Make sure that the packet Num still fits
                    packetNum++;
                    // Numbers run 1..255 and then wrap to 0, so the 256th data packet is numbered
                    // 0 with inverted number 255.
                    if (packetNum > 255)
                        packetNum -= 256;

                    // The complement lets the receiver check the number byte: packet 1 is sent as
                    // 1, 254.
                    invertedPacketNum = 255 - packetNum;
                    Crc16Ccitt ccitt16 = new Crc16Ccitt(InitialCrcValue.Zeros);
                    // The CRC covers the whole padded block, zero padding included.
                    crc = ccitt16.ComputeChecksumBytes(data);

                    // Each data packet must be ACKed within 10 s before the next one is read from
                    // the file.
                    SendYmodemPacket(stx, packetNum, invertedPacketNum, data, packetSize, crc, 2);

                    if (ReadByte(10 * 1000) != ACK)
                    {
                        info = "send a packet,not receive ACK";
                        return false;
                    }
                    // The clamp keeps progress from passing 80 when the loop runs more times than
                    // the computed count.
                    totalSendCount++;
                    if (totalSendCount > totalNeedSendCount)
                        totalSendCount = totalNeedSendCount;
                    // Multiplying before dividing keeps integer precision: after 12 of 24 packets,
                    // 10 + 840 / 24 = 45.
                    RaiseProcessIncreased(ProcessIncreased, 10 + 70 * totalSendCount / totalNeedSendCount);
                    //Continue loop with next packet
                } while (packetSize == bytesRead);

                //End of transmission
                byte[] tempData = { EOT };
                // A single EOT byte closes the file; the device must ACK it within 10 s.
                this.Sendbytes(tempData, 0, 1);

                //The EOT must be ACK'd
                if (ReadByte(10 * 1000) != ACK)
                {
                    info = "Send Finish\nEnd Packet Send,not Receive ACK";
                    return false;
                }
                // A short pause before the empty closing packet.
                System.Threading.Thread.Sleep(50);
                //当所有文件传送完成后要再发送一次空包,否则可能会卡住仪器
                packetNum = 0;
                invertedPacketNum = 255;
                data = new byte[packetSize];
                //CRC values for data
                crc = new byte[2];
                // An all-zero packet 0 closes the batch; no ACK is awaited for it, and progress
                // stops at 90.
                SendYmodemClosingPacket(stx, packetNum, invertedPacketNum, data, packetSize, crc, 2);
                RaiseProcessIncreased(ProcessIncreased, 90);

                DateTime dtendtime = DateTime.Now;
                TimeSpan ts = dtendtime.Subtract(dtbegintime);
                // ts.Minutes is only the minutes part, so hours are left out; the size is whole
                // kilobytes, rounded down.
                info = "File Send Success\nTime:" + ts.Minutes.ToString() + "m" + ts.Seconds.ToString() + "s\nsize:" + (fileSize / 1024).ToString() + "K";
                return true;
            }
            catch (TimeoutException)
            {
                // Only timeouts are turned into a result here; any other exception reaches the
                // caller after the finally block.
                info = ("Timeout");
                return false;
            }
            finally
            {
                // Runs on every exit from the try, including the early false returns.
                fileStream.Close();
            }
        }

        /// <summary>
        /// Fills block 0 with the file name, a zero byte, the decimal file size, a zero byte and
        /// zero padding. For "fw.bin" of 2048 bytes the block starts "fw.bin\0" "2048\0". Each char
        /// is cast straight to a byte, so only its low 8 bits are sent.
        /// </summary>
        void SendYmodemInitialPacket(byte stx, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, string path, FileStream fileStream, byte[] crc, int crcSize)
        {
            //stx                            /* Start of 128-byte or 1KB-byte datablock */
            //packageNumber                  /* Sequence number of the datablock within file transmisison */
            //invertedPackageNumber          /* 255 – Sequence number (insures every byte ok if broken) */
            //data                           /* Actual data in bytes*/
            //datasize                       /* Size of the data */
            //crc                            /* Calculated crc */
            //crcsize                        /* Size of the checksum */

            string fileName = Path.GetFileName(path);
            // The size goes out as ASCII decimal digits.
            string fileSize = fileStream.Length.ToString();

            //Name of the file (including filename extension)
            int fileNameLength = 0;
            // Copying stops early at an embedded NUL char, so the name ends there.
            for (; fileNameLength < fileName.Length; fileNameLength++)
            {
                if (fileName.ToCharArray()[fileNameLength] == (char)0)
                    break;
                data[fileNameLength] = (byte)fileName.ToCharArray()[fileNameLength];
            }
            //Information is separated by 0 byte term
            data[fileNameLength] = 0;

            //File size
            int fileSizeCount = 0;
            for (; fileSizeCount < fileSize.Length; fileSizeCount++)
            {
                //File end term
                if (fileSize.ToCharArray()[fileSizeCount] == (char)0)
                    break;

                data[fileNameLength + 1 + fileSizeCount] = (byte)fileSize.ToCharArray()[fileSizeCount];
            }
            //Term, not necessary since we are already initialising the whole array with 0 but for safety purposes
            data[fileNameLength + 1 + fileSizeCount] = 0;

            //Fill rest of the data with zeros - only send name and size, nothing else
            for (int i = fileNameLength + 1 + fileSizeCount + 1; i < dataSize; i++)
                data[i] = 0;

            // The CRC is computed over the finished block; assigning the crc parameter does not
            // change the caller's array.
            Crc16Ccitt ccitt16 = new Crc16Ccitt(InitialCrcValue.Zeros);
            crc = ccitt16.ComputeChecksumBytes(data);

            SendYmodemPacket(stx, packetNumber, invertedPacketNumber, data, dataSize, crc, crcSize);
        }

        /// <summary>
        /// Sends an all-zero packet whose CRC is computed here, which ends the batch on the
        /// receiver's side.
        /// </summary>
        void SendYmodemClosingPacket(byte stx, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, byte[] crc, int crcSize)
        {
            Crc16Ccitt ccitt16 = new Crc16Ccitt(InitialCrcValue.Zeros);
            crc = ccitt16.ComputeChecksumBytes(data);
            SendYmodemPacket(stx, packetNumber, invertedPacketNumber, data, dataSize, crc, crcSize);
        }

        /// <summary>
        /// Writes the frame as a start byte, the number, the inverted number, the data and then the
        /// CRC bytes.
        /// </summary>
        void SendYmodemPacket(byte stx, int packetNumber, int invertedPacketNumber,
            byte[] data, int dataSize, byte[] crc, int crcSize)
        {
            // Cleared before the frame goes out, so the ACK read after this call cannot be a byte
            // left over from earlier.
            _serialPort.DiscardInBuffer();

            // Write results are not checked; a failed write shows up later as a missing ACK.
            byte[] temp = { stx };
            this.Sendbytes(temp, 0, 1);
            temp = new byte[1] { (byte)packetNumber };
            this.Sendbytes(temp, 0, 1);
            temp = new byte[1] { (byte)invertedPacketNumber };
            this.Sendbytes(temp, 0, 1);
            this.Sendbytes(data, 0, dataSize);
            this.Sendbytes(crc, 0, crcSize);

        }

        /// <summary>
        /// 获取缓冲区的字节数
        /// </summary>
        /// <returns>缓冲区的字节数，异常返回-1</returns>
        public int BytesToRead()
        {
            // Returns -1 when the connection type is not SerialPort or the port throws; callers
            // that test "< 1" treat -1 as an empty buffer.
            try
            {
                if (this.ConnectT == ConnectType.SerialPort)
                {
                    return _serialPort.BytesToRead;
                }
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// 从缓冲区读取一个字节，timeout为-1时采用默认timeout
        /// </summary>
        /// <param name="timeout">超时</param>
        /// <exception cref="System.TimeoutException">出现超时时抛出</exception>
        /// <returns>返回读取到的值</returns>
        public int ReadByte(int timeout)
        {
            // Blocking single-byte read; a timeout is rethrown to the caller instead of being
            // turned into a code.
            try
            {
                // The raw argument is compared, so a negative value normally reassigns
                // DefaultTimeout. If the port is already at -1 (infinite), the value is left as it
                // is.
                if (_serialPort.ReadTimeout != timeout)
                    _serialPort.ReadTimeout = timeout < 0 ? this.DefaultTimeout : timeout;
                return _serialPort.ReadByte();
            }
            catch (TimeoutException)
            {
                // The catch only rethrows; timeouts and all other exceptions reach the caller
                // unchanged.
                throw;
            }
        }

        /// <summary>
        /// 从缓冲区读取指定大小的byte，直到足够的
        /// </summary>
        /// <param name="answer">存储读出来的byte</param>
        /// <returns>成功:读取到的byte的数量  失败：返回-1 </returns>
        public int ReadBytes(byte[] answer)
        {
            // An empty end tag means reading stops when the buffer is full or the line goes quiet.
            return this.ReadBytes(answer, this.DefaultTimeout, "");
        }

        /// <summary>
        /// 从缓冲区读取byte直到字符包含endtag中的某一字符(应该是完整的字符串，由于异构，改成逐字节比较)
        /// </summary>
        /// <param name="answer">存储读出来的byte</param>
        /// <param name="endtag">指定结束的string</param>
        /// <returns>成功:读取到的byte的数量  失败：返回-1 </returns>
        public int ReadBytes(byte[] answer, string endtag)
        {
            return this.ReadBytes(answer, this.DefaultTimeout, endtag);
        }

        /// <summary>
        /// 从缓冲区读取指定大小的byte，直到足够的timeout时间过去
        /// </summary>
        /// <param name="answer">存储读取到的byte</param>
        /// <param name="timeout">指定等待时间</param>
        /// <returns>成功:读取到的byte的数量  失败：返回-1 </returns>
        public int ReadBytes(byte[] answer, int timeout)
        {
            return this.ReadBytes(answer, timeout, "");
        }

        /// <summary>
        /// 从缓冲区读取byte直到读取到endtag的byte数组包含在answer中或者时间超过timeout 输出的answer是字符串格式
        /// </summary>
        /// <param name="answer">存储读取到的byte</param>
        /// <param name="timeout">等待时间</param>
        /// <param name="endtag">指定字符串的结束标签</param>
        /// <returns>成功:读取到的byte的数量   失败：返回-1</returns>
        public int ReadBytes(out string answer, int timeout, string endtag)
        {
            // The reply is capped at 64 bytes. A reply of one byte counts as failure, and success
            // returns 1, not the byte count. Each byte becomes the char with the same code.
            byte[] temp = new byte[64];
            answer = "";
            int count = this.ReadBytes(temp, timeout, endtag);
            // A -1 or -2 from the byte read also lands on the -1 return here.
            if (count > 1)
            {
                for (int i = 0; i < count; i++)
                {
                    answer += ((char)temp[i]).ToString();
                }
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// 通过插口调用，通讯3000009时会出现数据还在传输中断开通讯造成乱码现象
        /// </summary>
        /// <param name="strAnswer">输出回复数据</param>
        /// <param name="timeout">等待时间</param>
        /// <returns>返回状态</returns>
        public int GReadBytes(out string strAnswer, int timeout)
        {
            // Reads an entire reply of unknown length into a 40960-byte buffer, pausing after each
            // burst until the line stays quiet, then decodes it as GB2312.
            strAnswer = string.Empty;
            // A short pause so the first bytes of the reply can arrive.
            System.Threading.Thread.Sleep(10);
            byte[] buffer = new byte[40960];
            int rcount = 0;
            do
            {
                for (int i = 0; i < 200; i++) //经测试在USB线插入到串口时立马开始读，会抛超时→ 适应成等待200*10=2s
                {
                    if (this.BytesToRead() > 0)
                        break;
                    else
                    {
                        if (i == 199) return -1;
                        System.Threading.Thread.Sleep(10);
                    }
                }
                int readnum = 0;
                // Reads all bytes now buffered, appending after those already collected.
                try { readnum = _serialPort.Read(buffer, rcount, this.BytesToRead()); }
                catch (Exception) { return -1; }
                rcount += readnum;

                // Stops collecting once more than 40000 bytes are held.
                if (rcount > 40000) { break; }
                // A trailing CR (13) may end the reply. Replies under 3000 bytes get a 60 ms
                // grace; longer ones wait up to 10 × 30 ms for more data.
                if (buffer[rcount - 1] == 13)
                {
                    if (rcount < 3000)
                        System.Threading.Thread.Sleep(60);
                    else
                    {
                        for (int k = 0; k < 10; k++)
                        {
                            System.Threading.Thread.Sleep(30);
                            if (this.BytesToRead() > 0)
                                break;
                        }
                    }
                }
                else
                {
                    // Without a trailing CR the reply is treated as unfinished, so up to 25 × 30
                    // ms (750 ms) is allowed for more bytes.
                    for (int k = 0; k < 25; k++)
                    {
                        System.Threading.Thread.Sleep(30);
                        if (this.BytesToRead() > 0)
                            break;
                    }
                }


            } while (this.BytesToRead() > 0);
            // Returns 1 whenever the loop ends, even when it stopped at the 40000-byte cap.
            strAnswer = System.Text.Encoding.GetEncoding("GB2312").GetString(buffer, 0, rcount);
            return 1;
        }

        /// <summary>
        /// 更复杂的的读取方式，新加，请调用前先清空serialport的读缓冲区
        /// </summary>
        /// <param name="data">读到的数据</param>
        /// <param name="timeout">等待仪器回复的时间 默认通讯时间的2倍.</param>
        /// <returns>处理状态 读取到的字节个数 错误返回-2</returns>
        public int Readbytes(byte[] data, int timeout)
        {
            // One SerialPort.Read call, which returns once any bytes are available, so fewer than
            // data.Length bytes may come back. Callers that need an exact count loop, as
            // MultiParaLibFalImageRead does.
            return Readbytes(data, 0, data.Length, timeout);
        }

        /// <summary>
        /// 更复杂的的读取方式，新加，请调用前先清空serialport的读缓冲区
        /// </summary>
        /// <param name="data">读到的数据</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">要读取的字节数</param>
        /// <param name="timeout">等待仪器回复的时间 默认通讯时间的2倍.</param>
        /// <returns>处理状态 读取到的字节个数 错误返回-2</returns>
        public int Readbytes(byte[] data, int offset, int count, int timeout)
        {
            try
            {
                //等待的时间
                int num = timeout < 0 ? this.DefaultTimeout : timeout;
                // ReadTimeout is reassigned only when it differs from the value wanted.
                if (num != _serialPort.ReadTimeout)
                    _serialPort.ReadTimeout = num;
                return _serialPort.Read(data, offset, count);
            }
            catch
            {
                // Every failure, timeouts included, becomes -2, so callers cannot tell a timeout
                // from a port fault.
                return -2;
            }
        }

        /// <summary>
        /// 从缓冲区读取一个字节
        /// 判断扫码功能是否成功时用到
        /// </summary>
        /// <returns>返回读取到的字节 </returns>
        public int ReadByte()
        {
            try
            {
                // Uses whatever ReadTimeout the last call left on the port. Results 0..255 are
                // data bytes; -2 means failure.
                return _serialPort.ReadByte();
            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// 手工设置超时时间
        /// </summary>
        /// <param name="timeout"></param>
        public void SetTimeOut(int timeout)
        {
            // Negative values select DefaultTimeout; the setting stays until another helper
            // changes it.
            _serialPort.ReadTimeout = timeout < 0 ? this.DefaultTimeout : timeout;
        }

        /// <summary>
        /// 从缓冲区读取byte直到读取到endtag的byte数组包含在answer中 输出的answer是字符串格式
        /// </summary>
        /// <param name="answer">存储读取到的byte</param>
        /// <param name="timeout">等待时间</param>
        /// <param name="endtag">指定字符串的结束标签</param>
        /// <returns>成功(读取到的字节个数)、超时(-1)、失败(-2)</returns>
        public int ReadBytes(byte[] answer, int timeout, string endtag)
        {
            // Only -1 is replaced: by DefaultTimeout, or by 500 when DefaultTimeout is not
            // positive.
            if (timeout == -1) timeout = this.DefaultTimeout <= 0 ? 500 : this.DefaultTimeout;
            _serialPort.ReadTimeout = timeout;
            try
            {
                // Polls up to timeout + 1 times at 10 ms each, so the wait for the first byte is
                // about timeout × 10 ms: 1000 means about 10 s before -1.
                for (int i = 0; i <= timeout; i++)
                {
                    if (_serialPort.BytesToRead > 0)
                        break;
                    else
                    {
                        if (i == timeout)
                            return -1;
                        System.Threading.Thread.Sleep(10);
                    }
                }
                int endtaglen = endtag.Length;
                int answerlen = answer.Length;
                int readlen = 0;
                // Counts down empty polls. Eleven empty polls in a row, about 40 ms of silence,
                // end the read; every chunk received resets it to 10.
                int lastintervalreadnull = 10;
                while (true)
                {
                    // The chunk is clamped to the space left, so answer is never overrun.
                    int onceReadLen = _serialPort.BytesToRead;
                    //每次读取的字节数不能超过指定buff的长度  也就是不能超过answerlen - readlen
                    if (answerlen < readlen + onceReadLen) onceReadLen = answerlen - readlen;
                    if (onceReadLen > 0)
                    {
                        _serialPort.Read(answer, readlen, onceReadLen);
                        readlen = readlen + onceReadLen;
                        lastintervalreadnull = 10;
                        // A full buffer returns at once, even if more bytes are waiting on the
                        // port.
                        if (readlen == answerlen) return readlen;
                        // Only the last endtaglen bytes read so far are compared, as ASCII, after
                        // each chunk.
                        if (readlen >= endtaglen && endtaglen != 0)
                        {
                            if (Encoding.ASCII.GetString(answer, readlen - endtaglen, endtaglen) == endtag)
                            {
                                // A match is accepted only if nothing more arrives within 5 ms.
                                // Otherwise the tag was part of the data and reading continues.
                                System.Threading.Thread.Sleep(5);
                                if (_serialPort.BytesToRead > 0)
                                {
                                    continue;
                                }
                                return readlen;
                            }
                        }
                    }
                    else
                    {
                        // Silence returns the bytes collected so far, whether or not the end tag
                        // was seen, so a positive count does not prove the tag arrived.
                        if (lastintervalreadnull == 0)
                            return readlen;
                        lastintervalreadnull--;
                        System.Threading.Thread.Sleep(4);
                    }
                }
            }
            catch (TimeoutException)
            {
                // Only timeouts map to -1; any other exception maps to -2 just below.
                return -1;
            }
            catch (System.Exception)
            {
                return -2;
            }
        }

        /// <summary>
        /// 从缓冲区读取byte直到读取到endtag[]中的一个数组包含在stream中 输出的是字符串格式
        /// </summary>
        /// <param name="endTags">指定字符串数组的结束标签</param>
        /// <param name="stream">外部传过来的流</param>
        /// <returns>成功(1)、失败(-1)</returns>
        public int ReadBytes(string[] endTags, ref MemoryStream stream)
        {
            // Needs at least three tags of equal length; only endTags[0] sets how many trailing
            // bytes are compared.
            int endTaglen = endTags[0].Length;
            // This overload always uses a fixed 500 ms timeout for its blocking single-byte reads.
            _serialPort.ReadTimeout = 500;
            try
            {
                // Polls up to 501 times with 1 ms sleeps for the first byte.
                for (int i = 0; i <= 500; i++)
                {
                    if (_serialPort.BytesToRead > 0)
                        break;
                    else
                    {
                        if (i == 500)
                            return -1;
                        System.Threading.Thread.Sleep(1);
                    }
                }

                while (true)
                {
                    // Copies all buffered bytes to the caller's stream in one block.
                    int bufflen = _serialPort.BytesToRead;
                    if (bufflen > 0)
                    {
                        byte[] buf = new byte[bufflen];
                        _serialPort.Read(buf, 0, bufflen);
                        stream.Write(buf, 0, bufflen);
                    }
                    else
                    {
                        // With nothing buffered this blocks up to 500 ms. A timeout ends the whole
                        // call with -1, which is how a reply without any of the tags is cut off.
                        int readByte = _serialPort.ReadByte();//读不到抛出异常
                        if (readByte >= 0 && readByte <= 255)
                            stream.WriteByte((byte)readByte);
                    }

                    // The end check runs after each block or byte is added.
                    if (stream.Length >= endTaglen)
                    {
                        // Steps back to read the tail; the Read moves Position back to the end, so
                        // the next Write appends instead of overwriting.
                        stream.Position -= endTaglen;
                        byte[] buf = new byte[endTaglen];
                        stream.Read(buf, 0, endTaglen);
                        var endTag = CommonUtils.BytesToCharString(buf, 0, endTaglen);
                        // Only the first three tags are compared; a match ends the read.
                        if (endTags[0] == endTag || endTags[1] == endTag || endTags[2] == endTag)
                        {
                            break;
                        }
                    }
                }
                // Rewound so the caller reads from the start; the timeout path returns -1 without
                // rewinding.
                stream.Position = 0;
            }
            catch (TimeoutException)
            {
                return -1;
            }
            return 1;
        }

        public bool FirmwareCmdSend(byte[] data)
        {
            return true;
        }

        /// <summary>
        /// 向serialPort中写入数据
        /// </summary>
        /// <param name="data">要写入的数据</param>
        /// <returns>处理成功返回1   失败返回-2</returns>
        public int Sendbytes(byte[] data)
        {
            // Writes the whole array; returns 1 or -2.
            return this.Sendbytes(data, 0, data.Length);
        }

        /// <summary>
        /// 向serialPort中写入数据
        /// </summary>
        /// <param name="data">要写入的数据</param>
        /// <param name="offset">偏移量</param>
        /// <param name="length">要写入的数据长度</param>
        /// <returns>处理成功返回1   失败返回-2</returns>
        private int Sendbytes(byte[] data, int offset, int length)
        {
            // Any write exception, a closed port or a write timeout for example, becomes -2.
            int result = 1;
            try
            {
                _serialPort.Write(data, offset, length);
            }
            catch
            {
                result = -2;
            }
            return result;
        }

        /// <summary>
        /// 打算将SDK的所有获取数据到外部使用都调用Sendbytes(byte[] data,int offset,int length)来执行
        /// </summary>
        /// <param name="str">写入的字符串</param>
        /// <returns>执行状态(1:成功 -2:失败)</returns>
        public int Sendbytes(string str)
        {
            // The string is converted to bytes by CommonUtils.Getbytes and then written in one
            // call.
            Byte[] data = CommonUtils.Getbytes(str);
            return this.Sendbytes(data, 0, data.Length);
        }

        /// <summary>
        /// 读取失效图片
        /// </summary>
        /// <param name="count">返回失效的图片数目</param>
        /// <param name="failImages">返回失效图片</param>
        /// <returns>1：成功 0：仪器拒绝 -1：失败</returns>
        internal int MultiParaLibFalImageRead(ref int count, ref List<FailImage> failImages)
        {
            // Expects ACK, then "NO" and a 2-digit count, then for each image an 8-digit header,
            // width×height pixel bytes and a 512-byte info block, and finally a CR. Returns 1 with
            // every image collected, 0 on NAK, -1 otherwise.
            int length = 0;
            // The list is replaced on entry. On failure it keeps the images completed so far.
            failImages = new List<FailImage>();
            try
            {
                // Waits up to about 5 s (1000 × 5 ms) for the first byte.
                if (BytesToRead() < 1)
                {
                    for (int i = 0; i < 1000; i++)
                    {
                        if (BytesToRead() > 0)
                            break;
                        System.Threading.Thread.Sleep(5);
                        if (i == (1000 - 1))
                            return -1;
                    }

                }
                Byte[] reply = new byte[1];
                // The length is not checked; a failed read leaves reply[0] at 0 and falls through
                // to -1.
                length = Readbytes(reply, 500);
                // 6 is ACK; 21, tested below, is NAK.
                if (reply[0] == 6)
                {
                    //读取"NO"
                    reply = new byte[4];
                    // "NO" and the count may arrive in parts; each part is waited for up to 500 ms.
                    length = 0;
                    // Loops until the four bytes "NO" and two count digits are all in.
                    while (length < reply.Length)
                    {
                        int read = Readbytes(reply, length, reply.Length - length, 500);
                        if (read <= 0)
                            return -1;
                        length += read;
                    }

                    // Anything other than "NO" at the start is treated as a bad reply.
                    if (reply[0] == 'N' && reply[1] == 'O')
                    {
                        int width = 0;
                        int height = 0;

                        int nCount;
                        // The count is two ASCII digits, so 0..99. "NO03" means three images;
                        // "NO00" skips the image loop and goes straight to the CR check.
                        if (int.TryParse(Encoding.ASCII.GetString(reply).Substring(2, 2), out nCount))
                        {
                            // count is set before any image is read, so after a failure it can
                            // exceed failImages.Count.
                            count = nCount;
                            int waits = 0;
                            // Each pass waits until a whole 8-byte header is buffered before
                            // parsing it.
                            while (failImages.Count < count)
                            {
                                //等待图像开始
                                if (BytesToRead() < 8)
                                {
                                    // Up to 1000 polls at 5 ms, about 5 s, for each image header.
                                    if (++waits == 1000)
                                        return -1;
                                    System.Threading.Thread.Sleep(5);
                                    continue;
                                }
                                // The poll counter restarts for each image, so the 5 s limit
                                // applies to each header separately.
                                waits = 0;
                                reply = new byte[8];
                                length = Readbytes(reply, 500);
                                string strImageDimensions = Encoding.ASCII.GetString(reply);
                                int dimension = 0;

                                // Same header rule as ImageRead: two 4-digit ASCII numbers, each
                                // in 1..2999.
                                if (int.TryParse(strImageDimensions.Substring(0, 4), out dimension) && dimension > 0 && dimension < 3000)
                                {
                                    width = dimension;
                                    if (int.TryParse(strImageDimensions.Substring(4, 4), out dimension) && dimension > 0 && dimension < 3000)
                                    {
                                        height = dimension;
                                        length = width * height;
                                    }
                                    else
                                        return -1;
                                }
                                else
                                {
                                    return -1;
                                }

                                //接收图像数据
                                MemoryStream imagestream = new System.IO.MemoryStream();

                                // Reads exactly width×height bytes, so the info block that follows
                                // is not swallowed into the image.
                                while (imagestream.Length < width * height)
                                {
                                    if (BytesToRead() < 1)
                                    {
                                        for (int i = 0; i < 1000; i++)
                                        {
                                            if (BytesToRead() > 0)
                                                break;
                                            System.Threading.Thread.Sleep(5);
                                            if (i == (1000 - 1))
                                                return -1;
                                        }
                                    }
                                    // Each request asks only for the bytes still missing: for
                                    // 640×480, after 4096 bytes it asks for 303104.
                                    reply = new byte[width * height - imagestream.Length];
                                    // -1 selects DefaultTimeout. A -2 result makes Write throw,
                                    // and the outer catch returns -1.
                                    int value = this.Readbytes(reply, 0, reply.Length, -1);
                                    imagestream.Write(reply, 0, value);
                                }

                                // 25 50 75(100th of a degree with reference to the nearest neighboring camera) Fs56
                                // 25 50 75 (100th of a degree with reference to the preceding camera) Fs39
                                // 1(Prey Camera:Pre) 2(Current Camera:Cur) 3(Subsequent Camera:Nxt) Fs56
                                // 1(Prey Camera:Pre) 2(After Camera:Nxt) 3(Current Camera:Cur) Fs39
                                // :-32768~+32768 Fs56
                                // :-32768~+32768 Fs39
                                // 512Byte data
                                byte[] info = new byte[512];
                                int location = 0;
                                // Loops until all 512 info bytes are in, since one read may return
                                // only part of them.
                                while (location < 512)
                                {
                                    // A failed read (-2) ends the batch instead of moving location back.
                                    int read = Readbytes(info, location, info.Length - location, -1);
                                    if (read <= 0)
                                        return -1;
                                    location += read;
                                }
                                // Each FailImage takes the pixel stream and info block of one
                                // image, in the order the device sends them.
                                failImages.Add(new FailImage(width, height, imagestream, info));
                            }

                            // The batch must end with a CR byte.
                            reply = new byte[1];
                            length = Readbytes(reply, 0, reply.Length, -1);
                            // Any byte other than CR, including a failed read that leaves 0, gives
                            // -1.
                            if (reply[0] == 13)
                            {
                                return 1;
                            }
                            else
                                return -1;

                        }//Count
                        else
                        {
                            return -1;
                        }
                    }//'N'&&'O'
                    else
                        return -1;
                }
                else if (reply[0] == 21)
                {
                    // Drains up to 2048 bytes of the refusal in one read so they do not reach the
                    // next command.
                    reply = new byte[2048];
                    this.Readbytes(reply, 500);
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
                return -1;
            }
        }
    }
}
