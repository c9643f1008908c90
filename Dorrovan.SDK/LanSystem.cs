/*
 * Talks to a device over TCP through either a raw Socket or a TcpClient, and ConnectT picks which
 * one every send, read and availability helper uses. File uploads send a "STOR name size" line,
 * need a reply starting with 150, send the file in chunks and then look for a reply starting with
 * 226. The image readers expect a leading ACK (6) or NAK (21) byte, then ASCII size fields and raw
 * pixel bytes, and they poll BytesToRead before reading. A negative read timeout means
 * DefaultTimeout, and ReConnect dials the endpoint saved at construction again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Dorrovan.SDK
{
    class LanSystem
    {
        /// <summary>
        /// Each constructor sets only one of these two, and ConnectT says which one GetStream,
        /// BytesToRead and ReConnect use.
        /// </summary>
        private Socket _tcpSocket;
        private TcpClient _tcpClient;
        /// <summary>
        /// Taken from the connection when the object is built, so that ReConnect can dial the same
        /// peer again.
        /// </summary>
        public EndPoint _EndPoint;

        /// <summary>
        /// Set by the constructor that was used. A value other than the two handled ones makes
        /// GetStream return null and BytesToRead return -1.
        /// </summary>
        public ConnectType ConnectT { get; protected set; }

        /// <summary>
        /// Milliseconds. Each Readbytes overload that takes a timeout uses this value when it is
        /// given a negative one.
        /// </summary>
        public int DefaultTimeout { get; set; }

        public LanSystem(Socket tcpSocket)
          {
            this._EndPoint = tcpSocket.RemoteEndPoint;
            this._tcpSocket = tcpSocket;
            this.ConnectT = ConnectType.TcpSocket;
            this.DefaultTimeout = 1000;
        }

        public LanSystem(TcpClient tcpClient)
        {
            this._EndPoint = tcpClient.Client.RemoteEndPoint;
            this._tcpClient = tcpClient;
            this.ConnectT = ConnectType.Tcpclient;
            this.DefaultTimeout = 1000;
        }

        /// <summary>
        /// Returns 1 when the device answers 226 after the file is sent. It returns 0 when the 150
        /// reply or the closing reply is missing or wrong, -1 when the STOR line can't be sent or
        /// the final reply is not 226, and -2 for an empty filename or any exception.
        /// </summary>
        public int FileDownload(string path, string filename)
        {
            try
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    string size = fileStream.Length.ToString();
                    // The file is opened first, so a missing path gives -2 from the catch even
                    // when filename is also empty.
                    if (filename == string.Empty)
                        return -2;
                    // For example, a 2048-byte file named a.bin gives "STOR a.bin 2048" followed
                    // by CR LF.
                    string cmd = "STOR " + filename + " " + size + "\r\n";
                    // Sendbytes returns only 1 or -2, so this test catches the -2 failure.
                    if (this.Sendbytes(cmd) <= 0)
                        return -1;
                    byte[] data = new byte[100];
                    // Up to 3000 polls with a 1 ms sleep between them, so it waits at least about
                    // 3 s for the first reply.
                    if (!this.WaitForData(3000, 1))
                        return 0;
                    // A failed read returns -2, and then GetString throws; the catch turns that
                    // into -2.
                    int length = this.Readbytes(data, -1);
                    if (!Encoding.ASCII.GetString(data, 0, length).StartsWith("150"))
                        return 0;
                    byte[] buffer = new byte[1024];
                    int count;
                    // Sends 1024-byte chunks with a 0.2 ms busy-wait between them, and stops after
                    // a short or empty read.
                    do
                    {
                        count = fileStream.Read(buffer, 0, 1024);
                        if (count == 0)
                            break;
                        this.Sendbytes(buffer, 0, count);
                        LanSystem.Sleep(0.2);
                    }
                    while (count == 1024);

                    // The second status line is awaited in the same way as the first one.
                    data = new byte[100];
                    if (!this.WaitForData(3000, 1))
                        return 0;
                    length = this.Readbytes(data, -1);
                    if (Encoding.ASCII.GetString(data, 0, length).StartsWith("226"))
                        return 1;
                    return -1;
                }
                
            }
            catch (FileNotFoundException ex)
            {
                return -2;
            }
            catch (DirectoryNotFoundException ex)
            {
                return -2;
            }
            catch (Exception ex)
            {
                return -2;
            }
        }

        /// <summary>
        /// Reports progress 0 at the start, 10 once the device accepts the STOR line, 10 to 80
        /// while chunks are sent and 90 on success. info holds the reason for a failure, but a
        /// missing 150 reply within the polling window returns false and leaves info unchanged.
        /// </summary>
        public bool FileTran(
          string path,
          InfoSystem.ProcessIncreasedEventHandle ProcessIncreased,
          ref string info)
        {
            // Waits 100 ms before starting; now is the start time that the chunk pacing below is
            // measured from.
            Thread.Sleep(100);
            DateTime now = DateTime.Now;
            this.RaiseProcessIncreased(ProcessIncreased, 0);
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // 104857600 is 100 × 1024 × 1024 bytes.
                if (fileStream.Length < 1024L || fileStream.Length > 104857600L)
                {
                    info = "file size must between:1K ~ 100M";
                    return false;
                }
                // The file length goes out as decimal text after the bare file name, taken without
                // its directory.
                if (this.Sendbytes("STOR " + Path.GetFileName(path) + " " + fileStream.Length + "\r\n") <= 0)
                {
                    info = "rom name send fail";
                    return false;
                }
                try
                {
                    // 512-byte chunks sent so far, and the chunk count rounded up, for the progress.
                    int sent = 0;
                    // For example, a 1500-byte file gives (1500 + 511) / 512 = 3 chunks.
                    int chunks = (int)((fileStream.Length + 511) / 512);
                    byte[] reply = new byte[100];
                    if (!this.WaitForData(3000, 1))
                        return false;
                    int length = this.Readbytes(reply, -1);
                    // Readbytes returns -2 on a closed connection, a timeout or any error, so any
                    // value below 1 means there was no answer.
                    if (length < 1)
                    {
                        info = "Send Rom Name，No Answer";
                        return false;
                    }
                    if (!Encoding.ASCII.GetString(reply, 0, length).StartsWith("150"))
                    {
                        info = "result not start with 150";
                        return false;
                    }
                    this.RaiseProcessIncreased(ProcessIncreased, 10);
                    byte[] buffer = new byte[512];
                    // Per-chunk pause in milliseconds; it rises to 0.5 ms at the 512th chunk when
                    // more than 600 ms have passed since the start.
                    double time = 0.05;
                    int count;
                    // The last chunk may be shorter than 512 bytes. Only the count actually read
                    // is sent.
                    while ((count = fileStream.Read(buffer, 0, 512)) != 0)
                    {
                        this.Sendbytes(buffer, 0, count);
                        LanSystem.Sleep(time);
                        if (++sent == 512 && DateTime.Now.Subtract(now).TotalMilliseconds > 600.0)
                            time = 0.5;
                        // Integer arithmetic: after 2 of 3 chunks this gives 10 + 140 / 3 = 56,
                        // and after the last chunk it gives 80.
                        this.RaiseProcessIncreased(ProcessIncreased, 10 + 70 * sent / chunks);
                    }
                }
                catch (SocketException)
                {
                    info = "receive timeout";
                    return false;
                }
            }
            // The file stream is already closed here. Only the device's final status line is still
            // awaited.
            try
            {
                // Waits with DefaultTimeout (1000 ms by default) for the final status line.
                byte[] reply = new byte[100];
                int length = this.Readbytes(reply, -1);
                if (length < 1)
                {
                    info = "file send success,no answer";
                    return false;
                }
                string answer = Encoding.ASCII.GetString(reply, 0, length);
                if (answer.StartsWith("226"))
                {
                    this.RaiseProcessIncreased(ProcessIncreased, 90);
                    info = "success";
                    return true;
                }
                // 451 is the device's failure answer. Any other text is passed back in info.
                if (answer.StartsWith("451"))
                {
                    info = "ack start with 451,fail";
                    return false;
                }
                info = "file send complete,device's answer unrecognized:" + answer;
                return false;
            }
            catch (SocketException)
            {
                info = "unknown result";
                return false;
            }
        }

        /// <summary>
        /// Polls up to polls times, sleeping sleepMs between polls, until bytes are waiting; false
        /// when none arrive.
        /// </summary>
        private bool WaitForData(int polls, int sleepMs)
        {
            for (int index = 0; index < polls; ++index)
            {
                if (this.BytesToRead() > 0)
                    return true;
                Thread.Sleep(sleepMs);
            }
            return false;
        }

        /// <summary>
        /// Busy-waits on a Stopwatch so that fractional pauses such as 0.05 ms are possible, which
        /// Thread.Sleep can't do. It returns the elapsed milliseconds, which the callers shown here
        /// ignore.
        /// </summary>
        private static double Sleep(double time)
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            TimeSpan elapsed;
            do
            {
                elapsed = stopwatch.Elapsed;
            }
            while (elapsed.TotalMilliseconds < time);
            stopwatch.Stop();
            elapsed = stopwatch.Elapsed;

            return elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Reports nValue as a percentage to the caller's handler, with this object as the sender.
        /// A null handler is skipped.
        /// </summary>
        private void RaiseProcessIncreased(
          InfoSystem.ProcessIncreasedEventHandle ProcessIncreased,
          int nValue)
        {
            if (ProcessIncreased == null)
                return;
            ProcessIncreased(this, new ProcessIncreasedEventArgs(nValue));
        }

        public int Sendbytes(byte[] data)
        {
            return this.Sendbytes(data, 0, data.Length);
        }

        /// <summary>
        /// Getbytes maps one char to one byte, so an empty string sends a single zero byte.
        /// </summary>
        public int Sendbytes(string str)
        {
            byte[] bytes = CommonUtils.Getbytes(str);
            return this.Sendbytes(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Returns 1 once the write returns, and -2 when the stream can't write or anything throws.
        /// No other value comes back, so callers test for a result of 0 or below.
        /// </summary>
        private int Sendbytes(byte[] data, int offset, int length)
        {
            int result = 1;
            try
            {
                NetworkStream stream = this.GetStream();
                if (stream.CanWrite)
                  stream.Write(data, offset, length);
                else
                    result = -2;
            }
            catch
            {
                result = -2;
            }
            return result;
        }

        /// <summary>
        /// A return of 0 or -1 means nothing can be read. Every caller treats a value of 0 or below
        /// as "no data yet".
        /// </summary>
        public int BytesToRead()
        {
            int available = -1;
            switch (this.ConnectT)
            {
                case ConnectType.TcpSocket:
                    available = this._tcpSocket.Available;
                    break;
                case ConnectType.Tcpclient:
                    available = this._tcpClient.Available;
                    break;
            }
            return available;
        }

        public int Readbytes(byte[] data, int timeout)
        {
            return this.Readbytes(data, 0, data.Length, timeout);
        }

        /// <summary>
        /// Returns the bytes from one Read call, which may be fewer than count. A closed connection
        /// (Read gives 0) and any exception, including a read timeout, both give -2.
        /// </summary>
        public int Readbytes(byte[] data, int offset, int count, int timeout)
        {
            try
            {
                NetworkStream stream = this.GetStream();
                // The timeout is set again on every call, so one caller's value does not carry
                // over to the next read.
                stream.ReadTimeout = timeout < 0 ? this.DefaultTimeout : timeout;
                int read = stream.Read(data, offset, count);
                if (read != 0)
                    return read;
                return -2;
            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// Here timeout is a number of 1 ms polls, not a read timeout. It returns the byte count of
        /// one reply only when its last byte is CR, 0 when the connection closed, and -1 when no
        /// data comes in time, the reply lacks a trailing CR or anything throws.
        /// </summary>
        public int Readbytes(out string strAnswer, int timeout)
        {
            strAnswer = string.Empty;
            byte[] buffer = new byte[1500];
            try
            {
                NetworkStream stream = this.GetStream();
                stream.ReadTimeout = 2000;
                // The loop runs timeout + 1 times and gives up on the last pass: timeout 0 checks
                // once and returns -1 at once if nothing is waiting.
                for (int index = 0; index <= timeout; ++index)
                {
                    if (this.BytesToRead() > 0)
                        break;
                    if (index == timeout)
                        return -1;
                    Thread.Sleep(1);
                }
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                    return 0;
                if (count > 1500)
                    return -1;
                // Only the last byte of this single read is checked, so a reply split over two
                // reads is rejected.
                if (buffer[count - 1] == 0x0D)
                {
                    for (int index = 0; index < count; ++index)
                        strAnswer += ((char)buffer[index]).ToString();
                }
                else
                    return -1;
                return count;
            }
            catch (TimeoutException ex)
            {
                return -1;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Collects a reply of unknown length by reading whatever is available and then waiting for
        /// more. It stops when a wait ends with nothing new, or once more than 30000 bytes have
        /// arrived. The bytes are decoded as GB2312, and the count is returned, or -1 on any
        /// exception.
        /// </summary>
        public int GReadbytes(out string strAnswer)
        {
            strAnswer = string.Empty;
            byte[] data = new byte[40960];
            int destinationIndex = 0;
            try
            {
                NetworkStream stream = this.GetStream();
                stream.ReadTimeout = 3000;
                do
                {
                    // Reads at most what is waiting and at most what still fits in the 40960-byte
                    // buffer.
                    int read = stream.Read(data, destinationIndex, Math.Min(data.Length - destinationIndex, this.BytesToRead()));
                    destinationIndex += read;
                    if (destinationIndex <= 30000)
                    {
                        // Each interval step is a 5 ms sleep. A 1-byte total waits up to 200 ms,
                        // over 1024 bytes up to 100 ms, over 10240 bytes 200 ms after a CR or else
                        // 400 ms, and otherwise 50 ms.
                        int interval = 10;
                        if (destinationIndex > 10240)
                        {
                            interval = data[destinationIndex - 1] == 0x0D ? 40 : 80;
                        }
                        else if (destinationIndex > 1024)
                            interval = 20;
                        else if (destinationIndex == 1)
                            interval = 40;
                        // The wait ends early as soon as new bytes show up, and the do-while
                        // condition then reads them.
                        for (int index = 0; index < interval; ++index)
                        {
                            Thread.Sleep(5);
                            if (this.BytesToRead() > 0)
                                break;
                        }
                    }
                    else
                        break;
                }
                while (this.BytesToRead() > 0);
                strAnswer = Encoding.GetEncoding("GB2312").GetString(data, 0, destinationIndex);
                return destinationIndex;
            }
            catch (TimeoutException ex)
            {
                return -1;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Appends to the stream the caller passes in until it holds at least length + 7 bytes or
        /// more than width × height + 9 bytes. It then keeps only what follows the first 9 bytes.
        /// </summary>
        public int ImageRead(int length, int width, int height, ref MemoryStream imagestream)
        {
            byte[] data = new byte[2048];
            while (imagestream.Length < length + 7)
            {
                // Each wait allows up to 1000 polls with a 5 ms sleep, about 5 s, before it gives
                // up with -1.
                if (!this.WaitForData(1000, 5))
                    return -1;
                int count = this.Readbytes(data, 500);
                imagestream.Write(data, 0, count);
                // For example, 640 × 480 stops once more than 307209 bytes are held.
                if (imagestream.Length > width * height + 9)
                    break;
            }
            // The reply starts with the ACK and the 8-digit size; the picture follows them.
            imagestream = new MemoryStream(imagestream.ToArray(), 9, (int)imagestream.Length - 9);
            return 1;
        }

        /// <summary>
        /// Returns 1 with the picture in a new stream, 0 on a NAK reply, and -1 otherwise. After
        /// the ACK, 8 ASCII digits give the width and then the height, each 1 to 2999: "06400480"
        /// means 640 × 480.
        /// </summary>
        public int ImageRead(ref int width, ref int height, ref MemoryStream imagestream)
        {
            try
            {
                if (!this.WaitForData(1000, 5))
                    return -1;
                byte[] data = new byte[1];
                this.Readbytes(data, 500);
                if (data[0] == 6)
                {
                    // All 8 size digits must already be waiting right after the ACK byte, or the
                    // read fails at once.
                    if (this.BytesToRead() < 8)
                        return -1;
                    data = new byte[8];
                    if (this.Readbytes(data, 500) != 8)
                        return -1;
                    string s = Encoding.ASCII.GetString(data);
                    int result;
                    if (!int.TryParse(s.Substring(0, 4), out result) || result <= 0 || result >= 3000)
                        return -1;
                    width = result;
                    if (!int.TryParse(s.Substring(4, 4), out result) || result <= 0 || result >= 3000)
                        return -1;
                    height = result;
                    int size = width * height;
                    imagestream = new MemoryStream();
                    // The loop only ends through the break or a failed wait. On success the stream
                    // holds at least width × height + 1 bytes and is rewound to the start.
                    while (imagestream.Length < size + 1)
                    {
                        if (!this.WaitForData(1000, 5))
                            return -1;
                        byte[] chunk = new byte[2048];
                        int count = this.Readbytes(chunk, 500);
                        imagestream.Write(chunk, 0, count);
                        if (imagestream.Length > size)
                        {
                            imagestream.Position = 0L;
                            break;
                        }
                    }
                    return 1;
                }
                // A NAK is followed by two more bytes, which are read and dropped.
                if (data[0] == 21)
                {
                    data = new byte[2];
                    this.Readbytes(data, 500);
                    return 0;
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// After an ACK, "NO" and a two-digit count come first. Each failed image then brings an
        /// 8-digit width and height header, width × height pixel bytes and 512 parameter bytes, and
        /// a final CR ends the batch. It returns 1 on success, 0 on a NAK reply and -1 otherwise,
        /// and failImages keeps any images read before a failure.
        /// </summary>
        public int MultiParaLibFalImageRead(
          ref int count,
          ref List<FailImage> failImages)
        {
            failImages = new List<FailImage>();
            try
            {
                if (!this.WaitForData(1000, 5))
                    return -1;
                byte[] reply = new byte[1];
                this.Readbytes(reply, 500);
                if (reply[0] == 6)
                {
                    reply = new byte[4];
                    // "NO" and the count may arrive in parts; each part is waited for up to 500 ms.
                    int received = 0;
                    while (received < reply.Length)
                    {
                        int read = this.Readbytes(reply, received, reply.Length - received, 500);
                        if (read <= 0)
                            return -1;
                        received += read;
                    }
                    if (reply[0] == 78 && reply[1] == 79)
                    {
                        int result;
                        // For example, "NO05" sets count to 5. "NO00" skips the loop and goes
                        // straight to the closing CR check.
                        if (int.TryParse(Encoding.ASCII.GetString(reply).Substring(2, 2), out result))
                        {
                            count = result;
                            int waits = 0;
                            while (failImages.Count < count)
                            {
                                // Waits up to 1000 polls at 5 ms, about 5 s, until a full 8-byte
                                // header is available.
                                if (this.BytesToRead() < 8)
                                {
                                    // The counter goes back to 0 after each header, so every image
                                    // gets its own 5 s allowance.
                                    if (++waits == 1000)
                                        return -1;
                                    Thread.Sleep(5);
                                }
                                else
                                {
                                    waits = 0;
                                    reply = new byte[8];
                                    this.Readbytes(reply, 500);
                                    string s = Encoding.ASCII.GetString(reply);
                                    int width;
                                    int height;
                                    // Each dimension must be 1 to 2999, or the whole batch fails
                                    // with -1.
                                    if (int.TryParse(s.Substring(0, 4), out result))
                                    {
                                        if (result > 0 && result < 3000)
                                        {
                                            width = result;
                                            if (int.TryParse(s.Substring(4, 4), out result))
                                            {
                                                if (result > 0 && result < 3000)
                                                {
                                                    height = result;
                                                }
                                                else
                                                    return -1;
                                            }
                                            else
                                                return -1;
                                        }
                                        else
                                            return -1;
                                    }
                                    else
                                        return -1;
                                    MemoryStream imagestream = new MemoryStream();
                                    while (imagestream.Length < width * height)
                                    {
                                        if (!this.WaitForData(1000, 5))
                                            return -1;
                                        // The buffer holds exactly the pixel bytes still missing,
                                        // so a read can't take bytes of the parameter block. A
                                        // failed read (-2) makes Write throw, and the outer catch
                                        // turns that into -1.
                                        reply = new byte[width * height - (int)imagestream.Length];
                                        int read = this.Readbytes(reply, 0, reply.Length, -1);
                                        imagestream.Write(reply, 0, read);
                                    }
                                    byte[] para = new byte[512];
                                    int paraLength = 0;
                                    // Keeps reading until all 512 parameter bytes have arrived,
                                    // since a single read can return fewer; a failed read (-2)
                                    // ends the batch.
                                    while (paraLength < 512)
                                    {
                                        int read = this.Readbytes(para, paraLength, para.Length - paraLength, -1);
                                        if (read <= 0)
                                            return -1;
                                        paraLength += read;
                                    }
                                    failImages.Add(new FailImage(width, height, imagestream, para));
                                }
                            }
                            reply = new byte[1];
                            this.Readbytes(reply, 0, reply.Length, -1);
                            // 0x0D is the CR that must follow the last image.
                            if (reply[0] == 0x0D)
                                return 1;
                            return -1;
                        }
                        return -1;
                    }
                    return -1;
                }
                // On a NAK, up to 2048 bytes of the rest of the reply are read and dropped.
                if (reply[0] == 21)
                {
                    byte[] rejection = new byte[2048];
                    this.Readbytes(rejection, 500);
                    return 0;
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// After an ACK, 12 ASCII characters give "NO", a two-digit count, a 4-digit width and a
        /// 4-digit height: "NO0306400480" means 3 images of 640 × 480. The pixel bytes are appended
        /// to the caller's stream until it holds more than count × width × height bytes, and then
        /// it is rewound.
        /// </summary>
        public int FalImageRead(
          ref int count,
          ref int width,
          ref int height,
          ref MemoryStream stream)
        {
            try
            {
                if (!this.WaitForData(1000, 5))
                    return -1;
                byte[] reply = new byte[1];
                this.Readbytes(reply, 500);
                if (reply[0] == 6)
                {
                    if (this.BytesToRead() < 12)
                        return -1;
                    reply = new byte[12];
                    if (this.Readbytes(reply, 500) != 12)
                        return -1;
                    if (reply[0] != 78 || reply[1] != 79)
                        return -1;
                    string s = Encoding.ASCII.GetString(reply);
                    int result;
                    if (!int.TryParse(s.Substring(2, 2), out result) || result <= 0)
                        return -1;
                    count = result;
                    if (!int.TryParse(s.Substring(4, 4), out result) || result <= 0 || result >= 3000)
                        return -1;
                    width = result;
                    if (!int.TryParse(s.Substring(8, 4), out result) || result <= 0 || result >= 3000)
                        return -1;
                    height = result;
                    // The test covers the whole stream, including anything it held before the
                    // call.
                    while (stream.Length < count * height * width)
                    {
                        if (!this.WaitForData(1000, 5))
                            return -1;
                        byte[] chunk = new byte[2048];
                        int read = this.Readbytes(chunk, 500);
                        stream.Write(chunk, 0, read);
                        if (stream.Length > count * height * width)
                        {
                            stream.Position = 0L;
                            break;
                        }
                    }
                    return 1;
                }
                // On a NAK, one read of the device's reply is placed in the stream for the caller,
                // and 0 is returned.
                if (reply[0] == 21)
                {
                    byte[] chunk = new byte[2048];
                    int read = this.Readbytes(chunk, 500);
                    stream.Write(chunk, 0, read);
                    stream.Position = 0L;
                    return 0;
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Appends chunks to the stream until its last N bytes equal one of the first three end
        /// tags, where N is the length of endTags[0]. On a match the stream is rewound and 1 is
        /// returned. It returns -1 when no data arrives within the polling window or the connection
        /// closes; only a SocketException is turned into -1 here.
        /// </summary>
        public int Readbytes(string[] endTags, ref MemoryStream stream)
        {
            int length = endTags[0].Length;
            try
            {
                NetworkStream networkStream = this.GetStream();
                networkStream.ReadTimeout = 2000;
                while (true)
                {
                    // The number of 1 ms polls reuses the ReadTimeout value: 2000 at first, then
                    // 1000.
                    for (int index = 0; index <= networkStream.ReadTimeout; ++index)
                    {
                        if (this.BytesToRead() > 0)
                            break;
                        if (index == networkStream.ReadTimeout)
                            return -1;
                        Thread.Sleep(1);
                    }
                    byte[] buffer = new byte[2048];
                    int count = networkStream.Read(buffer, 0, buffer.Length);
                    if (count == 0 || count > 2048)
                        return -1;
                    stream.Write(buffer, 0, count);
                    if (stream.Length >= length)
                    {
                        // Steps back N bytes from the end of what was just written. The read below
                        // then leaves the position at the end again, ready for the next Write.
                        stream.Position -= length;
                        byte[] data = new byte[length];
                        stream.Read(data, 0, length);
                        // Byte for byte, so the JPEG end tag FF D9 03 can match.
                        string tail = CommonUtils.BytesToCharString(data, 0, length);
                        if (tail == endTags[0] || tail == endTags[1] || tail == endTags[2])
                        {
                            stream.Position = 0L;
                            break;
                        }
                        // Once the stream is long enough to test but has no tag at its end, the
                        // read timeout and the polling window both drop to 1000.
                        networkStream.ReadTimeout = 1000;
                    }
                }
            }
            catch (SocketException ex)
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// In socket mode each call wraps the socket in a new NetworkStream. A null result makes
        /// the caller's next use throw, and that caller's catch handles it.
        /// </summary>
        private NetworkStream GetStream()
        {
            switch (this.ConnectT)
            {
                case ConnectType.TcpSocket:
                    return new NetworkStream(this._tcpSocket);
                case ConnectType.Tcpclient:
                    return this._tcpClient.GetStream();
                default:
                    return null;
            }
        }

        /// <summary>
        /// A read that returns 0 within 100 ms means the peer closed, so it waits 2 s and
        /// reconnects. Bytes that are read are dropped. A timeout or other exception is swallowed,
        /// and the connection is left as it is.
        /// </summary>
        public void CheckConnect()
        {
            byte[] data = new byte[512];
            try
            {
                NetworkStream stream = this.GetStream();
                stream.ReadTimeout = 100;
                if (stream.Read(data, 0, data.Length) != 0)
                    return;
                Thread.Sleep(2000);
                this.ReConnect();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true after a new connection to the saved endpoint succeeds, and false when there
        /// is no endpoint or Connect raises a SocketException.
        /// </summary>
        public bool ReConnect()
        {
            if (this._EndPoint != null)
            {
                try
                {
                    switch (this.ConnectT)
                    {
                        case ConnectType.TcpSocket:
                            Socket tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            tcpSocket.Connect(this._EndPoint);
                            this._tcpSocket = tcpSocket;
                            break;
                        case ConnectType.Tcpclient:
                            TcpClient tcpClient = new TcpClient();
                            // Splits the endpoint's text at the first colon into the address
                            // before it and the port number after it.
                            tcpClient.Connect(new IPEndPoint(IPAddress.Parse(this._EndPoint.ToString().Substring(0, this._EndPoint.ToString().IndexOf(':'))), int.Parse(this._EndPoint.ToString().Substring(this._EndPoint.ToString().IndexOf(':') + 1))));
                            this._tcpClient = tcpClient;
                            break;
                    }
                }
                catch (SocketException ex)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
