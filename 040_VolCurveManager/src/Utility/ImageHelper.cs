/*
 * Builds a BitmapImage from a pack URI inside the VolCurveManager assembly. Any failure is
 * swallowed, and the image object is returned anyway, never null.
 */
using System;
using System.Windows.Media.Imaging;

namespace VolCurveManager.Utility
{
    static class ImageHelper
    {
        public static BitmapImage GetImageSouce(string strImagePath)
        {
            BitmapImage objSource = new BitmapImage();

            try
            {
                objSource.BeginInit();
                objSource.UriSource = new Uri("pack://application:,,,/VolCurveManager;Component/" + strImagePath,
                                              UriKind.Absolute);
                objSource.EndInit();
            }
            catch (Exception)
            {
            }

            return objSource;
        }
    }
}
