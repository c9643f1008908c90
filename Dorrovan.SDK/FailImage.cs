/*
 * Holds one image frame: its size, a bitmap stream converted from its raw pixels, and a byte
 * message.
 */
using System.Drawing.Imaging;
using System.IO;

namespace Dorrovan.SDK
{
    public class FailImage
    {
        public int Width { get; }
        public int Height { get; }
        public MemoryStream StreamImage { get; } = new MemoryStream();
        public byte[] Message { get; }
        internal FailImage(int w, int h, MemoryStream stream, byte[] msg)
        {
            this.Width = w;
            this.Height = h;
            // Reads w*h bytes, one per pixel, from the start of the stream. For example, a 640x480
            // frame reads 307200 bytes.
            byte[] bytedata = new byte[h * w];
            stream.Seek(0L, SeekOrigin.Begin);
            stream.Read(bytedata, 0, w * h);
            this.StreamImage.Position = 0L;
            this.StreamImage = Protocols.RawToBmp(bytedata, w, h);
            this.Message = msg;
        }
    }
}
