using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace I4Framework.Utilities
{
    /// <summary>Cursors drawn from elements (drag feedback that looks like the dragged item).</summary>
    public static class CursorHelper
    {
        /// <summary>
        /// A cursor showing element drawn at width x height pixels, with its hot spot at
        /// (xHotSpot, yHotSpot).
        /// </summary>
        public static Cursor CreateCursor(UIElement element, int xHotSpot, int yHotSpot, int width, int height)
        {
            element.Measure(new Size(width, height));
            element.Arrange(new Rect(0, 0, width, height));
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            byte[] png;
            using (MemoryStream pngStream = new MemoryStream())
            {
                encoder.Save(pngStream);
                png = pngStream.ToArray();
            }

            // A .cur file with one PNG image: header, one directory entry, the image.
            MemoryStream cursor = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(cursor);
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            writer.Write((byte)(width >= 256 ? 0 : width));
            writer.Write((byte)(height >= 256 ? 0 : height));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)xHotSpot);
            writer.Write((short)yHotSpot);
            writer.Write(png.Length);
            writer.Write(22);
            writer.Write(png);
            writer.Flush();
            cursor.Position = 0;
            return new Cursor(cursor);
        }
    }
}
