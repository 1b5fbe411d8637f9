using System.IO;
using System.Windows.Input;

namespace MovieMaker.Themes
{
    public static class BitmapCursor
    {
        /// <summary>
        /// Wraps the bitmap as PNG in a one-image .cur file, hot spot in its middle.
        /// </summary>
        public static Cursor CreateBmpCursor(System.Drawing.Bitmap bitmap)
        {
            var png = new MemoryStream();
            bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            var cur = new MemoryStream();
            var writer = new BinaryWriter(cur);
            // Header: reserved, type 2 (cursor), one image.
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            // Directory entry: size (0 stands for 256), colours, reserved, hot spot, data size
            // and offset.
            writer.Write((byte)(bitmap.Width % 256));
            writer.Write((byte)(bitmap.Height % 256));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)(bitmap.Width / 2));
            writer.Write((short)(bitmap.Height / 2));
            writer.Write((int)png.Length);
            writer.Write(22);
            writer.Write(png.ToArray());
            writer.Flush();
            cur.Position = 0;
            return new Cursor(cur);
        }
    }
}
