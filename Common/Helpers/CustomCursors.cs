using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Common.Helpers
{
    public static class CustomCursors
    {
        /// <summary>
        /// A cursor showing the bitmap, with its hot spot at (hotX, hotY). The bitmap is written as
        /// a 32-bit .cur image in memory and loaded through Cursor(Stream), which works on Windows
        /// and under Mono alike.
        /// </summary>
        public static Cursor CreateCursor(Bitmap bitmap, int hotX, int hotY)
        {
            int width = bitmap.Width, height = bitmap.Height;
            int maskStride = ((width + 31) / 32) * 4;
            int imageSize = 40 + width * height * 4 + maskStride * height;
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // ICONDIR: reserved, type 2 (cursor), one image.
            w.Write((short)0);
            w.Write((short)2);
            w.Write((short)1);
            // ICONDIRENTRY
            w.Write((byte)(width >= 256 ? 0 : width));
            w.Write((byte)(height >= 256 ? 0 : height));
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write((short)hotX);
            w.Write((short)hotY);
            w.Write(imageSize);
            w.Write(6 + 16);
            // BITMAPINFOHEADER; the height counts the colour rows and the mask rows.
            w.Write(40);
            w.Write(width);
            w.Write(height * 2);
            w.Write((short)1);
            w.Write((short)32);
            w.Write(0);
            w.Write(width * height * 4 + maskStride * height);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            // Colour rows bottom-up, BGRA.
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    w.Write(c.B);
                    w.Write(c.G);
                    w.Write(c.R);
                    w.Write(c.A);
                }
            }
            // AND mask bottom-up: a set bit leaves the screen pixel (a transparent pixel).
            for (int y = height - 1; y >= 0; y--)
            {
                byte[] row = new byte[maskStride];
                for (int x = 0; x < width; x++)
                {
                    if (bitmap.GetPixel(x, y).A < 128) row[x / 8] |= (byte)(0x80 >> (x % 8));
                }
                w.Write(row);
            }
            w.Flush();
            stream.Position = 0;
            return new Cursor(stream);
        }
    }
}
