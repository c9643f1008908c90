/*
 * Carries an image command's result code and elapsed time. Depending on the constructor, it also
 * holds a JPEG stream, a raw frame converted to BMP, or several frames turned into FailImage
 * entries. A positive result means image data is stored. Otherwise the streams stay null, except
 * that the multi-frame constructor keeps the raw stream when result is 0.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dorrovan.SDK2
{
    public class ImageResponse
    {
        public MemoryStream StreamData { get; private set; }
        public MemoryStream StreamImage { get; private set; }
        public int Result { get; private set; }
        public TimeSpan CommendTime { get; private set; }
        public Imageformat ImageFormat { get; private set; }
        public int Count { get; private set; }
        public List<MemoryStream> ImageList=new List<MemoryStream>();
        public List<FailImage> FailImageList = new List<FailImage>();

        /// <summary>
        /// For JPEG data, StreamData and StreamImage are the same object, so reading either one
        /// moves the position of both.
        /// </summary>
        public ImageResponse(int result, MemoryStream stream, TimeSpan ts)
        {
            Result = result;
            CommendTime = ts;
            if (result > 0)
            {
                StreamData = stream;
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
        //一幅bmp图片
        public ImageResponse(int result, MemoryStream stream, TimeSpan ts, int width,int height)
        {
            Result = result;
            CommendTime = ts;
            if (result > 0)
            {
                StreamData = stream;
                StreamData.Seek(0, SeekOrigin.Begin);
                // Reads the first width*height bytes as one frame. StreamData is the same object
                // as stream, so afterwards it is positioned past the frame, while StreamImage
                // holds the converted bitmap.
                byte[] buffer = new byte[width * height];
                stream.Position = 0;
                stream.Read(buffer, 0, width * height);
                StreamImage = Protocols.RawToBmp(buffer, width, height);
                StreamImage.Seek(0, SeekOrigin.Begin);
                StreamImage.Position = 0;
                ImageFormat = Imageformat.Bitmap;
            }
            else
            {
                StreamData = StreamImage = null;
            }
        }
        //多幅
        public ImageResponse(int result, MemoryStream stream, TimeSpan ts, int count, int width, int height)
        {
            Result = result;
            CommendTime = ts;
            FailImageList = new List<FailImage>();
            if (result > 0)
            {
                Count = count;
                StreamData = stream;
                StreamData.Seek(0, SeekOrigin.Begin);
                // Frames lie back to back, with frame i starting at byte i*width*height; for
                // 640x480 frames, frame 2 starts at 614400. Each frame is copied into its own
                // stream and becomes a FailImage with an empty message.
                for (int i = 0; i < count; i++)
                {
                    byte[] buffer = new byte[height * width];
                    stream.Position = i * (width * height);
                    stream.Read(buffer, 0, width * height);
                    MemoryStream imagestream = new MemoryStream();
                    imagestream.Write(buffer, 0, buffer.Length);
                    imagestream.Seek(0, SeekOrigin.Begin);
                    FailImageList.Add(new FailImage(width, height, imagestream, new byte[0]));
                }

                ImageFormat = Imageformat.Bitmap;
            }
            else if (result == 0)
            {
                StreamData = stream;
                StreamData.Seek(0, SeekOrigin.Begin);
            }
        }
        /// <summary>
        /// Takes FailImage objects that are already built. When result is 0 or less, FailImageList
        /// stays the empty list from its initializer and Count stays 0.
        /// </summary>
        public ImageResponse(int result, TimeSpan ts, int count, List<FailImage> imagelist)
        {
            Result = result;
            CommendTime = ts;
            if (result > 0)
            {
                Count = count;
                FailImageList = imagelist;
                ImageFormat = Imageformat.Bitmap;
            }
        }
        /// <summary>
        /// This constructor never sets either stream, so both are null whatever the result.
        /// </summary>
        public ImageResponse(int result, TimeSpan ts)
        {
            Result = result;
            CommendTime = ts;
            if (result == -2 || result == -1)
            {
                StreamData = StreamImage = null;
            }
        }
        public enum Imageformat
        {
            Raw,
            Jpeg,
            Png,
            Bitmap
        }
    }
}
