/*
 * Makes a translucent copy of an image by drawing it through GDI+ with a colour matrix whose alpha
 * scale is the given opacity. It returns a new Bitmap the same size as the source.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace WPF.MDI
{
    public static class BitmapExtensions
    {
        public static Image SetOpacity(this Image image, float opacity)
        {
            ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
            // A new ColorMatrix is the identity, and Matrix33 scales alpha. An opacity of 0.5
            // turns a pixel alpha of 255 into about 128, while 1 leaves it unchanged.
            colorMatrix.Matrix33 = opacity;

            ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
            imageAttributes.SetColorMatrix(colorMatrix,
                                            ColorMatrixFlag.Default,
                                            ColorAdjustType.Bitmap);


            // The caller owns the returned bitmap. It matches the source size, so the destination
            // rectangle maps pixels one to one.
            Bitmap bitmap = new Bitmap(image.Width, image.Height);
            using (System.Drawing.Graphics gp = System.Drawing.Graphics.FromImage(bitmap))
            {
                gp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                gp.DrawImage(image,
                    new Rectangle(0, 0, image.Width, image.Height),
                    0,
                    0,
                    image.Width,
                    image.Height,
                    GraphicsUnit.Pixel,
                    imageAttributes);
            }


            return bitmap;

        }
    }
}
