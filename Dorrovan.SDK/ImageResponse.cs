/*
 * Wraps the result of an image command: a status code, the elapsed time, and image data in a shape
 * chosen by the constructor used. A positive result means data is present. That data is a JPEG
 * stream used as is, one raw frame converted to a bitmap, or several raw frames split into
 * FailImage entries. Raw frames are converted through Protocols.RawToBmp. ImageFormat keeps its
 * default value, Raw, whenever no constructor branch sets it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Dorrovan.SDK
{
    public class ImageResponse
    {
        public MemoryStream StreamData { get; private set; }
        public MemoryStream StreamImage { get; private set; }
        public List<MemoryStream> ImageList = new List<MemoryStream>();
        public List<FailImage> FailImageList = new List<FailImage>();
        public int Result { get; private set; }
        public TimeSpan CommendTime { get; private set; }
        public Imageformat ImageFormat { get; private set; }
        public int Count { get; private set; }
        public enum Imageformat
        {
            Raw,
            Jpeg,
            Png,
            Bitmap
        }
        public ImageResponse(int result, MemoryStream stream, TimeSpan ts)
        {
            Result = result;
            CommendTime = ts;
            if (result > 0)
            {
                StreamData = stream;
                // The same stream object backs both properties, so reading one moves the other's
                // position.
                StreamImage = stream;
                StreamData.Seek(0, SeekOrigin.Begin);
                StreamImage.Seek(0, SeekOrigin.Begin);
                ImageFormat = Imageformat.Jpeg;
            }
            else
            {
                StreamData = StreamImage = null;
            }
        }
        public ImageResponse(int result, MemoryStream stream, TimeSpan ts, int width, int height)
        {
            Result = result;
            CommendTime = ts;
            if (result > 0)
            {
                StreamData = stream;
                StreamData.Seek(0, System.IO.SeekOrigin.Begin);
                // Only the first width*height bytes are used, one byte per pixel.
                byte[] brBmp = new byte[width * height];
                stream.Position = 0L;
                stream.Read(brBmp, 0, width * height);
                StreamImage = Protocols.RawToBmp(brBmp, width, height);

                StreamImage.Seek(0, System.IO.SeekOrigin.Begin);
                StreamImage.Position = 0L;
                ImageFormat = Imageformat.Bitmap;
            }
            else
            {
                StreamData = StreamImage = null;
            }
        }
        public ImageResponse(int result, MemoryStream stream, TimeSpan ts, int count, int width, int height)
        {
            Result = result;
            CommendTime = ts;
            FailImageList = new List<FailImage>();
            if (result > 0)
            {
                this.Count = count;
                StreamData = stream;
                StreamData.Seek(0, System.IO.SeekOrigin.Begin);
                // Frame i starts at byte i*width*height; for example, in a 640x480 sequence frame
                // 2 starts at 614400. A stream that is too short leaves the rest of that frame's
                // buffer as zeros.
                for (int i = 0; i < count; i++)
                {
                    byte[] bytedata = new byte[height * width];
                    stream.Position = i * width * height;
                    stream.Read(bytedata, 0, width * height);
                    MemoryStream _stream = new MemoryStream();
                    _stream.Write(bytedata, 0, bytedata.Length);
                    _stream.Seek(0, SeekOrigin.Begin);
                    this.FailImageList.Add(new FailImage(width, height, _stream, new byte[0]));
                }
                ImageFormat = Imageformat.Bitmap;
            }
            else if (result == 0)
            {
                // A zero result keeps the raw data but builds no frames and leaves Count at 0.
                StreamData = stream;
                StreamData.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }
        public ImageResponse(int result, TimeSpan ts, int count, List<FailImage> imagelist)
        {
            Result = result;
            CommendTime = ts;
            if (result > 0)
            {
                Count = count;
                // The caller's list is stored as is, replacing the empty default list.
                FailImageList = imagelist;
                ImageFormat = Imageformat.Bitmap;
            }
        }
        public ImageResponse(int result, TimeSpan ts)
        {
            Result = result;
            CommendTime = ts;
            // Only -1 and -2 are handled here. Both properties are already null by default, so
            // they stay null for every result.
            if (result == -2 || result == -1)
            {
                StreamData = StreamImage = null;
            }
        }
    }


}
