using I4Framework;
using System.Collections.Concurrent;
using System.Windows.Media.Imaging;
using VolatilityTrend.DataStruct;

namespace VolatilityTrend
{
    /// <summary>
    /// Process-wide data of the volatility trend.
    /// </summary>
    static class Global
    {
        /// <summary>
        /// The last volatility quote per symbol; the quote grid's IV columns are read from it.
        /// </summary>
        public static ConcurrentDictionary<string, GreeksInfo> g_mapGreeksInfo = new ConcurrentDictionary<string, GreeksInfo>();

        /// <summary>
        /// An image of this assembly's resources by its pack path; a failure is logged and leaves
        /// the image empty.
        /// </summary>
        public static BitmapImage GetImageSouce(string strImagePath)
        {
            BitmapImage objImageSource = new BitmapImage();
            try
            {
                objImageSource.BeginInit();
                objImageSource.UriSource = new System.Uri(strImagePath, System.UriKind.Relative);
                objImageSource.EndInit();
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.CatchError, null, "GetImageSouce():" + e.ToString());
            }
            return objImageSource;
        }
    }
}
