/*
 * Drives a device over a SerialPort supplied by the caller, using blocking reads that poll
 * BytesToRead and sleep. Read methods differ in what ends them: a full buffer, an end tag, a quiet
 * line or a trailing CR. ImageRead and MultiParaLibFalImageRead parse an ACK, ASCII size digits
 * and raw pixels. FileTran checks the device's first byte and hands the file to YmodemTransmit,
 * which sends 1024-byte CRC-16 blocks and reports progress through the callback. Several reads set
 * the port's ReadTimeout, and that value stays in force for later calls that do not set it, such
 * as ReadByte().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Ports;

namespace Dorrovan.SDK2
{
    /// <summary>
    /// 读取数据包
    /// </summary>
    internal class SerSystem
    {
        /// <summary>
        /// Used by every method. This class never opens the port; Close closes it.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// 当前的连接方式
        /// </summary>
        public ConnectType ConnectT { get; protected set; }

        /// <summary>
        /// Milliseconds used by reads given a negative timeout (for ReadBytes with an end tag, only
        /// -1); the constructor sets 1000.
        /// </summary>
        public int DefaultTimeout { get; set; }

        public SerSystem(SerialPort serialPort)
        {
            this._serialPort = serialPort;
            // ConnectT stays SerialPort, which BytesToRead requires before it reports a count.
            ConnectT = ConnectType.SerialPort;
            DefaultTimeout = 1000;
        }

        /// <summary>
        /// Returns 1 with width, height and imagestream set, 0 when the device answers NAK (0x15),
        /// and -1 for a timeout, a bad header, any other first byte or an exception. The header is
        /// eight ASCII digits, width then height, each 1..2999; "06400480" gives 640 × 480 and ilen
        /// 307200.
        /// </summary>
        public int ImageRead(ref int width, ref int height, ref MemoryStream imagestream)
        {
            int ilen = 0;//字节缓冲区长度
            try
            {
                Byte[] valData;
                //先判断包的连接内容是否够用
                if (BytesToRead() < 1)
                    for (int i = 0; i < 1000; i++)
                    {
                        // Waits up to 1000 polls of 5 ms, about 5 s, for the first byte.
                        if (BytesToRead() > 0)
                            break;
                        Thread.Sleep(5);
                        if (i == 999)
                            return -1;
                    }
                //ack
                valData = new Byte[1];
                // A failed read returns -2 and leaves valData[0] at 0, which falls through to -1.
                Readbytes(valData, 500);
                if (valData[0] == 0x06)
                {
                    // At serial speed the header may still be on its way after the ACK.
                    for (int i = 0; i < 1000 && BytesToRead() < 8; i++)
                        Thread.Sleep(5);
                    //判断字节是否读取完毕
                    if (BytesToRead() >= 8)
                    {
                        valData = new Byte[8];
                        if (Readbytes(valData, 500) == 8)
                        {
                            string strvalue = Encoding.ASCII.GetString(valData);
                            int intvalue;
                            if (int.TryParse(strvalue.Substring(0, 4), out intvalue))
                            {
                                if (intvalue > 0 && intvalue < 3000)
                                {
                                    // width is assigned before the height digits are checked, so a
                                    // rejected height still leaves width changed.
                                    width = intvalue;
                                    if (int.TryParse(strvalue.Substring(4, 4), out intvalue))
                                    {
                                        if (intvalue > 0 && intvalue < 3000)
                                        {
                                            height = intvalue;
                                            ilen = (width) * (height);
                                        }
                                        else return -1;
                                    }
                                    else return -1;
                                }
                                else return -1;
                            }
                            else return -1;
                        }
                        else return -1;
                    }
                    else return -1;

                    //开始读取图像包
                    imagestream = new MemoryStream();
                    // Reads chunks of up to 2048 bytes until the stream holds more than ilen
                    // bytes, that is, the pixels plus the trailing CR. A last chunk can carry
                    // further bytes, which stay in the stream.
                    while (imagestream.Length < ilen + 1) //因为后面有个CR回车符，所以要多读一个
                    {
                        if (BytesToRead() < 1)
                            for (int i = 0; i < 1000; i++)
                            {
                                if (BytesToRead() > 0)
                                    break;
                                Thread.Sleep(5);
                                if (i == 999)
                                    return -1;
                            }
                        Byte[] buffer = new Byte[2048];
                        // Readbytes returns -2 on error; Write then throws on the negative count,
                        // and the outer catch returns -1.
                        int num = Readbytes(buffer, 500);
                        imagestream.Write(buffer, 0, num);
                        if (imagestream.Length > ilen)
                        {
                            // Rewound so the caller reads from the first pixel.
                            imagestream.Position = 0;
                            break;
                        }
                    }
                    return 1;
                }
                else if (valData[0] == 0x15)//802格式处理(KO回复)
                {
                    // Consumes up to two more bytes of the NAK reply within 500 ms.
                    valData = new Byte[2];
                    Readbytes(valData, 500);//CR回车符
                    return 0;
                }
                return -1;
            }
            catch
            {
                return -1;
            }

        }

        public void Close()
        {
            _serialPort.Close();
        }

        /// <summary>
        /// 当设备设为默认通讯口时调用
        /// </summary>
        /// <param name="cmdstr">命令前缀</param>
        public void ChangeComPara(string cmdstr, Connector ConnectParameters)
        {
            // Sets the open port's parameters from ConnectParameters for the three prefixes; any
            // other prefix changes nothing.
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
                default:
                    break;
            }
        }

        #region process the ymodem transmit

        /// <summary>
        /// Skips the call when no handler is given.
        /// </summary>
        private void RaiseProcessIncreased(InfoSystem.ProcessIncreasedEventHandle ProcessIncreased, int nValue)
        {
            if (ProcessIncreased != null)
                ProcessIncreased(this, new ProcessIncreasedEventArgs(nValue));
        }

        /// <summary>
        /// Waits about 5 s (499 polls of 10 ms) for the device's first byte, which must be ACK
        /// (0x06) or 'C' (0x43); anything else fails. Files of 500 bytes or less are rejected here,
        /// and YmodemTransmit also rejects anything under 1024 bytes, so an 800-byte file passes
        /// here and fails there.
        /// </summary>
        public bool FileTran(string path, InfoSystem.ProcessIncreasedEventHandle ProcessIncreased, ref string info)
        {
            for (int i = 0; i < 500; i++)
            {
                if (i == 499)
                {
                    info = "FileTran timeout";
                    return false;
                }
                if (BytesToRead() > 0)
                {
                    // A byte is already buffered, so this returns without waiting.
                    switch (ReadByte(-1))
                    {
                        case 0x06:
                        case 0x43:
                            break;
                        default:
                            info = "FileTran 格式错误";
                            return false;
                    }
                    break;
                }
                Thread.Sleep(10);
            }
            // Opened here; YmodemTransmit closes it when it returns.
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            if (fileStream.Length <= 500)
            {
                fileStream.Close();
                info = "固件大小异常，请检查固件是否正常，更新终止！";
                return false;
            }
            return YmodemTransmit(path, fileStream, ProcessIncreased, ref info);
        }

        /// <summary>
        /// The sequence is: discard input; wait 12 s for 'C'; send block 0 with name and size;
        /// expect ACK within 1 s; expect 'C' within 10 s; send data blocks, each acknowledged
        /// within 10 s; send EOT (0x04) and expect ACK; then send an all-zero block 0 without
        /// reading a reply. Returns true with a summary in info, or false with the reason.
        /// </summary>
        private bool YmodemTransmit(string path, FileStream fileStream, InfoSystem.ProcessIncreasedEventHandle ProcessIncreased, ref string info)
        {
            RaiseProcessIncreased(ProcessIncreased, 0);
            DateTime startTime = DateTime.Now;
            int packetNumber = 0x00;
            int invertedPacketNumber = 0xFF;
            byte[] data = new byte[1024];
            byte[] crc = new byte[2];
            int fileSize = (int)fileStream.Length;
            // 0x1E00000 is 31457280 bytes, 30 × 1024 × 1024; larger files and files under 1024
            // bytes are rejected before anything is sent.
            if (fileSize > 0x1E00000)
            {
                fileStream.Close();
                info = "数据超过30M，无法传输";
                return false;
            }
            if (fileSize < 1024)
            {
                fileStream.Close();
                info = "文件大小过小，请确认是否正确";
                return false;
            }
            int sentBlocks = 0;
            // Rounds up: 5000 bytes is 4 full blocks plus one partial, so 5.
            int blockCount = fileSize / 1024 + (fileSize % 1024 != 0 ? 1 : 0);

            try
            {
                _serialPort.DiscardInBuffer();
                // ReadByte throws TimeoutException when the wait runs out; the catch below turns
                // that into info "Timeout".
                if (ReadByte(12000) != 0x43)
                {
                    info = "Can't begin the transfer.";
                    return false;
                }
                SendYmodemInitialPacket(0x02, packetNumber, invertedPacketNumber, data, 1024, path, fileStream, crc, 0x02);
                if (ReadByte(1000) != 0x06)
                {
                    info = "Can't send the initial packet";
                    return false;
                }
                RaiseProcessIncreased(ProcessIncreased, 10);
                if (ReadByte(10000) != 0x43)
                {
                    info = "Can't send the main packet";
                    return false;
                }
                int length;
                do
                {
                    length = fileStream.Read(data, 0, 1024);
                    // An empty read ends the loop. For an exact multiple of 1024, e.g. 2048 bytes,
                    // the third read returns 0 after two full blocks.
                    if (length == 0)
                        break;
                    // The final short block is padded with zeros to 1024 bytes before its CRC is
                    // taken.
                    for (int i = length; i < 1024; i++)
                    {
                        data[i] = 0x00;
                    }
                    packetNumber++;
                    // Block numbers run 1..255, then wrap to 0; the complement byte is 255 minus
                    // the number.
                    if (packetNumber > 0xFF)
                    {
                        packetNumber = packetNumber - 0x100;
                    }
                    invertedPacketNumber = 0xFF - packetNumber;
                    Crc16Ccitt ccitt = new Crc16Ccitt(InitialCrcValue.Zeros);
                    crc = ccitt.ComputeChecksumBytes(data);
                    SendYmodemPacket(0x02, packetNumber, invertedPacketNumber, data, 1024, crc, 0x02);
                    if (ReadByte(10000) != 0x06)
                    {
                        info = "Can't send a packet";
                        return false;
                    }
                    sentBlocks++;
                    if (sentBlocks > blockCount)
                    {
                        sentBlocks = blockCount;
                    }
                    // Integer progress: after block 3 of 5 this is 10 + 210 / 5 = 52.
                    RaiseProcessIncreased(ProcessIncreased, nValue: 10 + 70 * sentBlocks / blockCount);
                }
                while (1024 == length);

                // EOT after the last block; it must be acknowledged within 10 s.
                Sendbytes(new Byte[] { 0x04 }, 0, 1);
                if (ReadByte(10000) != 0x06)
                {
                    info = "传输完成\n传输终止指令发送失败";
                    return false;
                }
                Thread.Sleep(50);

                // The closing block 0 is all zeros, which a YMODEM receiver reads as the end of
                // the batch.
                packetNumber = 0x00;
                invertedPacketNumber = 0xFF;
                data = new byte[1024];
                crc = new byte[2];
                SendYmodemClosingPacket(0x02, packetNumber, invertedPacketNumber, data, 1024, crc, 0x02);
                RaiseProcessIncreased(ProcessIncreased, 90);
                // Minutes is only the minutes component, so hours are not shown; the size is
                // blockCount in 1024-byte blocks.
                TimeSpan timeSpan = DateTime.Now.Subtract(startTime);
                info = "文件传输完成\n" +
                    "耗时:" + timeSpan.Minutes.ToString() + "分" + timeSpan.Seconds.ToString() + "秒" + "\n"
                    + "大小:" + blockCount.ToString() + "K";
                return true;
            }
            catch (TimeoutException)
            {
                info = "Timeout";
                return false;
            }
            finally
            {
                fileStream.Close();
            }
        }
        /// <summary>
        /// Block 0 data is the file name bytes, NUL, the file length in decimal digits, NUL, then
        /// zeros up to dataSize; "fw.bin" of 5000 bytes gives fw.bin, NUL, 5000, NUL and zeros.
        /// Each char is cast to a byte, so only its low 8 bits are sent. The crc argument is
        /// replaced by a fresh CRC over data.
        /// </summary>
        private void SendYmodemInitialPacket(byte stx, int packetNumber, int invertedPacketNumber, Byte[] data, int dataSize, string path, FileStream fileStream, Byte[] crc, int crcSize)
        {
            string getFileName = Path.GetFileName(path);
            string fileStreamSize = fileStream.Length.ToString();
            int i = 0;
            for (; i < getFileName.Length && getFileName.ToCharArray()[i] != 0x0; i++)
            {
                data[i] = (byte)getFileName.ToCharArray()[i];
            }
            data[i] = 0x00;
            int j = 0;
            for (; j < fileStreamSize.Length && fileStreamSize.ToCharArray()[j] != 0x00; j++)
            {
                data[i + 1 + j] = (byte)fileStreamSize.ToCharArray()[j];
            }
            data[i + 1 + j] = 0x00;
            for (int k = i + 1 + j + 1; k < dataSize; k++)
            {
                data[k] = 0x00;
            }
            Crc16Ccitt ccitt = new Crc16Ccitt(InitialCrcValue.Zeros);
            crc = ccitt.ComputeChecksumBytes(data);
            SendYmodemPacket(stx, packetNumber, invertedPacketNumber, data, dataSize, crc, crcSize);
        }

        private void SendYmodemClosingPacket(byte stx, int packetNumber, int invertedPacketNumber, Byte[] data, int dataSize, Byte[] crc, int crcSize)
        {
            // The CRC is taken over data as passed, which is all zeros from YmodemTransmit.
            Crc16Ccitt ccitt = new Crc16Ccitt(InitialCrcValue.Zeros);
            crc = ccitt.ComputeChecksumBytes(data);
            SendYmodemPacket(stx, packetNumber, invertedPacketNumber, data, dataSize, crc, crcSize);
        }

        private void SendYmodemPacket(byte stx, int packetNumber, int invertedPacketNumber, Byte[] data, int dataSize, Byte[] crc, int crcSize)
        {
            // Clears pending input first, so the next ReadByte sees the reply to this packet. Then
            // writes the frame byte, block number, its complement, dataSize bytes of data and
            // crcSize CRC bytes as five separate writes.
            _serialPort.DiscardInBuffer();
            Sendbytes(new Byte[] { stx }, 0, 1);
            Sendbytes(new Byte[] { (byte)packetNumber }, 0, 1);
            Sendbytes(new Byte[] { (byte)invertedPacketNumber }, 0, 1);
            Sendbytes(data, 0, dataSize);
            Sendbytes(crc, 0, crcSize);
        }
        #endregion


        /// <summary>
        /// 获取能读取的字节数
        /// </summary>
        /// <returns></returns>
        public int BytesToRead()
        {
            // Returns -1 when the connection is not a serial port or the port throws. Callers test
            // < 1 or > 0, so -1 counts as no data.
            try
            {
                if (ConnectT == ConnectType.SerialPort)
                    return _serialPort.BytesToRead;
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int ReadByte(int timeout)
        {
            try
            {
                // A negative timeout selects DefaultTimeout. Any exception, the TimeoutException
                // included, reaches the caller.
                _serialPort.ReadTimeout = timeout < 0 ? DefaultTimeout : timeout;
                return _serialPort.ReadByte();
            }
            catch (TimeoutException)
            {
                throw;
            }
        }

        /// <summary>
        /// 默认的读取函数
        /// </summary>
        /// <returns></returns>
        public int ReadBytes(Byte[] answer)
        {
            // Uses DefaultTimeout with no end tag, so the read ends only when the buffer is full
            // or the line stays quiet.
            return ReadBytes(answer, DefaultTimeout, "");
        }

        public int ReadBytes(Byte[] answer, string endtag)
        {
            return ReadBytes(answer, DefaultTimeout, endtag);
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public int ReadBytes(Byte[] answer, int timeout)
        {
            return ReadBytes(answer, timeout, "");
        }

        public int ReadBytes(out string answer, int timeout, string endtag)
        {
            // Reads at most 64 bytes and returns their count only if more than one byte arrived,
            // so a one-byte reply gives -1. Each byte maps to the char with the same code.
            Byte[] recevie = new byte[64];
            answer = "";
            int length = ReadBytes(recevie, timeout, endtag);
            if (length > 1)
            {
                for (int i = 0; i < length; i++)
                {
                    answer += (((char)recevie[i]).ToString());
                }
                return length;
            }
            return -1;
        }

        /// <summary>
        /// 读取命令的应答串
        /// </summary>
        /// <param name="timeout">超时时间，单位ms</param>
        /// <returns></returns>
        public int GReadBytes(out string strAnswer, int timeout)
        {
            // Returns -1 unless more than one byte is buffered within about 2 s (a later chunk may
            // be a single byte). Otherwise it reads until the port stays quiet, stops early past
            // 40000 bytes, and decodes as GB2312, or one character per byte when a length field of
            // 0x81..0x83 follows the lead byte (a framed reply over 127 bytes), as CommandResponse
            // reads it.
            strAnswer = string.Empty;
            Thread.Sleep(10);
            const int MAX_BUF = 4096 * 10;
            Byte[] buffer = new byte[MAX_BUF];

            int count = 0;

            do
            {
                //循环等待读取结束
                for (int ii = 0; ii < 200; ++ii)
                {
                    if (_serialPort.BytesToRead > (count == 0 ? 1 : 0))
                    {
                        break;
                    }
                    else if (ii == 199)
                    {
                        return -1; //超时，缓冲区中无数据！
                    }
                    Thread.Sleep(10);
                }

                // Reads whatever is buffered, capped by the space left in the 40960-byte buffer.
                int iCount = _serialPort.Read(buffer, count, Math.Min(MAX_BUF - count, _serialPort.BytesToRead));
                count += iCount;

                if (count > 40000)
                    break;

                // After a chunk ending in CR, it waits 60 ms if under 3000 bytes, else up to 10 ×
                // 30 ms; after any other chunk, up to 25 × 30 ms. The loop ends when no new data
                // has arrived by then, so a 200-byte reply ending in CR returns about 60 ms after
                // its last chunk.
                if (buffer[count - 1] == 0x0D)
                {
                    if (count < 3000)
                    {
                        Thread.Sleep(60);
                    }
                    else
                    {
                        for (int ii = 0; ii < 10; ++ii)
                        {
                            Thread.Sleep(30);
                            if (BytesToRead() > 0)
                                break;
                        }
                    }
                }
                else
                {
                    for (int ii = 0; ii < 25; ++ii)
                    {
                        Thread.Sleep(30);
                        if (BytesToRead() > 0)
                            break;
                    }
                }
            }
            while (BytesToRead() > 0);

            strAnswer = Encoding.GetEncoding(buffer[1] >= 0x81 && buffer[1] <= 0x83 ? "ISO-8859-1" : "GB2312").GetString(buffer, 0, count);
            return 1;
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="timeout"></param>
        /// <returns>-1 timeout  -2 exp</returns>
        public int Readbytes(byte[] data, int timeout)
        {
            // Makes one Read call and returns how many bytes it got, possibly fewer than
            // data.Length. Any exception, a timeout included, gives -2.
            return Readbytes(data, 0, data.Length, timeout);
        }

        public int Readbytes(byte[] data, int offset, int count, int timeout)
        {
            try
            {
                _serialPort.ReadTimeout = timeout < 0 ? DefaultTimeout : timeout;
                return _serialPort.Read(data, offset, count);
            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// Blocks for whatever ReadTimeout was last set; any exception gives -2.
        /// </summary>
        public int ReadByte()
        {
            try
            {
                return _serialPort.ReadByte();
            }
            catch
            {
                return -2;
            }
        }
        /// <summary>
        /// 设置超时时间
        /// </summary>
        /// <param name="timeout"></param>
        public void SetTimeOut(int timeout)
        {
            _serialPort.ReadTimeout = timeout < 0 ? DefaultTimeout : timeout;
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public int ReadBytes(Byte[] answer, int timeout, string endtag)
        {
            // Only -1 is replaced, by DefaultTimeout, or by 500 when that is not positive. Other
            // negative values go straight to the ReadTimeout setter below, which rejects them
            // before the try.
            if (timeout == -1)
                timeout = DefaultTimeout <= 0 ? 500 : DefaultTimeout;
            _serialPort.ReadTimeout = timeout;
            int tagLength, answerLength, index, pollsLeft, i;
            try
            {
                // The wait counts polls, not milliseconds. Each poll sleeps 10 ms, so timeout 500
                // waits about 5 s for the first byte before returning -1.
                for (i = 0; i <= timeout; i++)
                {
                    if (_serialPort.BytesToRead > 0)
                        break;
                    if (i == timeout)
                    {
                        return -1;
                    }
                    Thread.Sleep(10);
                }
                tagLength = endtag.Length;
                answerLength = answer.Length;
                index = 0;
                pollsLeft = 10;

                // Ends when answer is full, when the last tagLength bytes equal endtag and nothing
                // follows within 5 ms, or after 10 empty polls of 4 ms in a row. The tag is tested
                // only at the end of each chunk.
                while (true)
                {
                    int read = _serialPort.BytesToRead;
                    //not enough;
                    if (answerLength < index + read)
                    {
                        // Clamps the chunk to the space left in answer; any extra bytes stay in
                        // the port buffer for the next read.
                        read = answerLength - index;
                    }

                    if (read > 0)
                    {
                        _serialPort.Read(answer, index, read);
                        index += read;
                        pollsLeft = 10;
                        if (index == answerLength)
                        {
                            return index;
                        }
                        else if (index >= tagLength && tagLength != 0)
                        {
                            // endtag is compared as ASCII text against the last bytes received; an
                            // empty endtag skips this check.
                            if (Encoding.ASCII.GetString(answer, index - tagLength, tagLength) == endtag)
                            {
                                //多读
                                Thread.Sleep(5);
                                if (_serialPort.BytesToRead > 0)
                                    continue;
                                return index;
                            }
                        }
                    }
                    else
                    {
                        if (pollsLeft == 0)
                        {
                            return index;
                        }
                        pollsLeft--;
                        Thread.Sleep(4);
                    }
                }
            }
            catch (TimeoutException)
            {
                // A timeout maps to -1 and any other exception to -2.
                return -1;
            }
            catch (Exception)
            {
                return -2;
            }
        }
        /// <summary>
        /// 多个结尾标识
        /// </summary>
        /// <param name="endTags"></param>
        /// <param name="stream"></param>
        /// <returns>-1 timeout  1 success  -2 exception</returns>
        public int ReadBytes(string[] endTags, ref MemoryStream stream)
        {
            // Reads until the stream ends with one of endTags[0..2], so all three must exist and
            // have the length of endTags[0]. It compares only after each chunk or byte, so a tag
            // followed by more bytes in the same chunk is not seen. Assumes the stream's position
            // is at its end, as for a new stream, and resets the position to 0 on success. Only
            // TimeoutException is caught (-1); other exceptions reach the caller.
            int endtaglen = endTags[0].Length;
            _serialPort.ReadTimeout = 500;
            try
            {
                // Up to 501 polls with 1 ms sleeps for the first byte, then -1.
                for (int i = 0; i <= 500; i++)
                {
                    if (_serialPort.BytesToRead > 0)
                        break;
                    if (i == 500)
                        return -1;
                    Thread.Sleep(1);
                }
                while (true)
                {
                    int iLen = _serialPort.BytesToRead;
                    if (iLen > 0)
                    {
                        Byte[] buffer = new Byte[iLen];
                        _serialPort.Read(buffer, 0, iLen);
                        stream.Write(buffer, 0, iLen);
                        if (stream.Length >= endtaglen)
                        {
                            // Steps back over the last tag-length bytes and reads them, which
                            // leaves the position at the end again.
                            stream.Position -= endtaglen;
                            Byte[] endtag = new Byte[endtaglen];
                            stream.Read(endtag, 0, endtaglen);
                            string endtaginfo = CommonUtils.BytesToCharString(endtag, 0, endtaglen);
                            if (endtaginfo == endTags[0] || endtaginfo == endTags[1] || endtaginfo == endTags[2])
                                break;
                        }
                        continue;
                    }
                    // Nothing is buffered, so a blocking ReadByte waits up to the 500 ms
                    // ReadTimeout; on timeout the method returns -1.
                    int b = _serialPort.ReadByte();
                    if (b >= 0 && b <= 0xFF)
                    {
                        stream.WriteByte((Byte)b);
                    }
                    if (stream.Length >= endtaglen)
                    {
                        stream.Position -= endtaglen;
                        Byte[] endtag = new Byte[endtaglen];
                        stream.Read(endtag, 0, endtaglen);
                        string endtaginfo = CommonUtils.BytesToCharString(endtag, 0, endtaglen);
                        if (endtaginfo == endTags[0] || endtaginfo == endTags[1] || endtaginfo == endTags[2])
                            break;
                    }
                }
                stream.Position = 0;
            }
            catch (TimeoutException)
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// 应答命令处理
        /// </summary>
        /// <param name="data">缓冲区</param>
        /// <returns></returns>
        public bool FirmwareCmdSend(Byte[] data)
        {
            return true;
        }

        public int Sendbytes(Byte[] data)
        {
            return Sendbytes(data, 0, data.Length);
        }

        /// <summary>
        /// Returns 1 after the write, or -2 if the port throws.
        /// </summary>
        private int Sendbytes(Byte[] data, int offset, int length)
        {
            int code = 1;
            try
            {
                _serialPort.Write(data, offset, length);
            }
            catch
            {
                code = -2;
            }
            return code;
        }

        /// <summary>
        /// 发送字符串
        /// </summary>
        /// <param name="str">待发送字符串</param>
        /// <returns></returns>
        public int Sendbytes(String str)
        {
            // Converts with CommonUtils.Getbytes, the same conversion the Protocols command
            // builders return.
            Byte[] data = CommonUtils.Getbytes(str);
            return Sendbytes(data, 0, data.Length);
        }

        #region Multi parameter lib fail image capture step,batch capture
        /// <summary>
        /// The reply is: ACK; "NO" plus two ASCII digits giving the image count; for each image, an
        /// eight-digit width/height header as in ImageRead, width × height pixel bytes and a
        /// 512-byte mask; then a final CR. "NO03" reads three images. Returns 1 when the CR
        /// arrives, 0 on NAK and -1 otherwise. failImages is replaced on entry, so after a failure
        /// it holds the images read so far.
        /// </summary>
        internal int MultiParaLibFalImageRead(ref int count, ref List<FailImage> failImages)
        {
            int ilen = 0;//字节缓冲区长度
            failImages = new List<FailImage>();
            try
            {
                Byte[] valData;
                int width, height;
                MemoryStream img;
                //先判断包的连接内容是否够用
                if (BytesToRead() < 1)
                    for (int i = 0; i < 1000; i++)
                    {
                        if (BytesToRead() > 0)
                            break;
                        Thread.Sleep(5);
                        if (i == 999)
                            return -1;
                    }
                //ACK
                valData = new Byte[1];
                ilen = Readbytes(valData, 500);
                if (valData[0] == 0x06)
                {
                    //取数据标识
                    for (int i = 0; i < 1000 && BytesToRead() < 4; i++)
                        Thread.Sleep(5);
                    valData = new Byte[4];
                    ilen = Readbytes(valData, 500);
                    // count is set as soon as the digits parse, before any image is read; "NO00"
                    // skips the loop and goes straight to the final CR.
                    if (valData[0] == 'N' && valData[1] == 'O')
                    {
                        int num;
                        if (int.TryParse(Encoding.ASCII.GetString(valData).Substring(2, 2), out num))
                        {
                            count = num;
                            int wait = 0;
                            while (failImages.Count < count)
                            {
                                // Polls every 5 ms until the 8-byte header is buffered, for up to
                                // 1000 polls, as for the pixels below.
                                if (BytesToRead() < 8)
                                {
                                    if (++wait == 1000)
                                        return -1;
                                    Thread.Sleep(5);
                                }
                                else
                                {
                                    wait = 0;
                                    valData = new Byte[8];
                                    ilen = Readbytes(valData, 500);
                                    string strvalue = Encoding.ASCII.GetString(valData);
                                    if (int.TryParse(strvalue.Substring(0, 4), out num))
                                    {
                                        if (num > 0 && num < 3000)
                                        {
                                            width = num;
                                            if (int.TryParse(strvalue.Substring(4, 4), out num))
                                            {
                                                if (num > 0 && num < 3000)
                                                {
                                                    height = num;
                                                    ilen = width * height;
                                                }
                                                else return -1;
                                            }
                                            else return -1;
                                        }
                                        else return -1;
                                    }
                                    else return -1;

                                    //开始读取位图
                                    img = new MemoryStream();
                                    while (img.Length < width * height)
                                    {
                                        if (BytesToRead() < 1)
                                            for (int i = 0; i < 1000; i++)
                                            {
                                                if (BytesToRead() > 0)
                                                    break;
                                                Thread.Sleep(5);
                                                if (i == 999)
                                                    return -1;
                                            }
                                        // buffer covers only the bytes still missing, so this read
                                        // never takes mask bytes. A -2 from Readbytes makes Write
                                        // throw, which the outer catch turns into -1.
                                        Byte[] buffer = new Byte[width * height - img.Length];
                                        int readCount = Readbytes(buffer, 0, buffer.Length, -1);
                                        img.Write(buffer, 0, readCount);
                                    }

                                    //读取512个字符图形掩模
                                    Byte[] mask = new Byte[512];
                                    int maskRead = 0;
                                    while (maskRead < 512)
                                    {
                                        // Loops because one Read may return fewer than 512 bytes;
                                        // a negative result ends the whole read with -1.
                                        int read = Readbytes(mask, maskRead, mask.Length - maskRead, -1);
                                        if (read < 0)
                                            return -1;
                                        maskRead += read;
                                    }
                                    failImages.Add(new FailImage(width, height, img, mask));
                                }
                            }
                            //<CR>
                            valData = new Byte[1];
                            ilen = Readbytes(valData, 0, valData.Length, -1);
                            // The last byte, read with DefaultTimeout, must be CR (0x0D).
                            if (valData[0] == 0x0D)
                                return 1;
                            return -1;
                        }
                        return -1;
                    }
                    return -1;
                }
                else if (valData[0] == 0x15)//802格式处理(KO回复)
                {
                    // On NAK, consumes up to 2048 bytes within 500 ms and returns 0.
                    Byte[] buffer = new Byte[2048];
                    Readbytes(buffer, 500);
                    return 0;
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }
        #endregion

        /// <summary>
        /// Nested enum: inside SerSystem, ConnectT and the check in BytesToRead use this type
        /// rather than the namespace-level ConnectType.
        /// </summary>
        public enum ConnectType
        {
            None,
            SerialPort,
            TcpSocket,
            Tcpclient
        }
    }
}
