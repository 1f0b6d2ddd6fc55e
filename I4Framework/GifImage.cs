using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace I4Framework
{
    /// <summary>
    /// An Image that plays an animated GIF given by URI in GifSource (for example
    /// "pack://siteoforigin:,,,/" + Prop.AppDictionariesRPath + "Images/loading.gif"), looping
    /// while it is visible.
    /// </summary>
    public class GifImage : Image
    {
        public static readonly DependencyProperty GifSourceProperty = DependencyProperty.Register(
            "GifSource", typeof(string), typeof(GifImage), new PropertyMetadata(null, (d, e) => ((GifImage)d).Load()));

        public static readonly DependencyProperty FrameIndexProperty = DependencyProperty.Register(
            "FrameIndex", typeof(int), typeof(GifImage), new PropertyMetadata(0, (d, e) => ((GifImage)d).ShowFrame()));

        private GifBitmapDecoder decoder;
        private Int32Animation animation;

        public GifImage()
        {
            IsVisibleChanged += (s, e) => Animate();
        }

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        public int FrameIndex
        {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        /// <summary>
        /// Stops any running frame animation and clears the image before loading, so frames of the
        /// old GIF are never shown against the new decoder.
        /// </summary>
        private void Load()
        {
            BeginAnimation(FrameIndexProperty, null);
            decoder = null;
            Source = null;
            if (string.IsNullOrEmpty(GifSource)) return;
            try
            {
                decoder = new GifBitmapDecoder(new Uri(GifSource, UriKind.RelativeOrAbsolute),
                    BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[GifImage] " + GifSource + ": " + ex.Message);
                return;
            }
            int frames = decoder.Frames.Count;
            // 100 ms per frame over the whole range, for example 12 frames run 0 to 11 in 1200 ms,
            // then repeat.
            animation = new Int32Animation(0, frames - 1, new Duration(TimeSpan.FromMilliseconds(Math.Max(1, frames) * 100)))
            {
                RepeatBehavior = RepeatBehavior.Forever
            };
            Source = decoder.Frames[0];
            Animate();
        }

        private void Animate()
        {
            // A still GIF keeps showing frame 0 and gets no animation.
            if (decoder == null || decoder.Frames.Count < 2) return;
            // Hidden means the animation is removed; becoming visible starts it again from frame
            // 0.
            BeginAnimation(FrameIndexProperty, IsVisible ? animation : null);
        }

        private void ShowFrame()
        {
            // Values outside the decoder's frame range are ignored.
            if (decoder != null && FrameIndex >= 0 && FrameIndex < decoder.Frames.Count)
                Source = decoder.Frames[FrameIndex];
        }
    }
}
