/*
 * Wraps one raw frame. The constructor reads w*h bytes from the start of the given stream,
 * converts them with Protocols.RawToBmp into StreamImage, and keeps the size and message bytes
 * alongside.
 */
using System.IO;

namespace Dorrovan.SDK2
{
    public class FailImage
    {
        public MemoryStream StreamImage { get; } = new MemoryStream();
        public byte[] Message { get; }
        public int Width { get; }
        public int Height { get; }
        internal FailImage(int w, int h, MemoryStream stream, byte[] msg)
        {
            Width = w;
            Height = h;
            byte[] buffer = new byte[h * w];
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(buffer, 0, w * h);
            StreamImage.Position = 0;
            StreamImage = Protocols.RawToBmp(buffer, w, h);
            Message = msg;
        }
    }
}
