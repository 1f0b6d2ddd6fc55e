/*
 * Shows a four-digit numeric captcha in four text blocks and keeps the expected answer in code.
 * Reset draws the digits first and stores their string. It then loops once per slot, giving the
 * matching text block its digit plus a random colour, margin and rotation, so the displayed digits
 * and code come from the same draw.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager {
    /* 사용방법
     * 기본적으로 Reset 서브루틴은 Captcha_Loaded와 MouseLeftButtonDown에 연결되어있음.
     * 틀릴경우 Reset() 호출해야함
     * 입력창 비교는 입력값과 captcha.code 비교 
     */
    public partial class Captcha : UserControl {
        /// <summary>
        /// Expected answer, holding the four digits as one string: 3, 0, 7, 0 gives "3070", so
        /// leading zeros and repeated digits are kept. It stays empty until the first Reset.
        /// </summary>
        public string code = "";

        public Captcha() {
            InitializeComponent();

            Loaded +=new System.Windows.RoutedEventHandler(Captcha_Loaded);
        }

        private void Captcha_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            Reset();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Reset();
        }

        public void Reset() {
            try {
                int a =0, b =0, c =0, d =0;
                int red =0,green =0,blue =0;
                int red_temp =0, green_temp =0, blue_temp =0;
                int MarginL = 0, MarginT = 0, MarginR = 0, MarginB = 0;
                int AngD = 0;

                Random rn = new Random();

                // Next(10) yields 0 through 9, one draw per digit.
                a = rn.Next(10);
                b = rn.Next(10);
                c = rn.Next(10);
                d = rn.Next(10);

                // 입력값 비교는 해당 값으로 한다.
                code = a.ToString() + b.ToString() + c.ToString() + d.ToString();

                // Each pass draws fresh style values and applies them to exactly one of the four
                // text blocks, chosen by i.
                for (int i = 0; i < 4; i++) {
                    // 글자색은 약간 어둡게 처리한다.
                    red_temp = rn.Next(255);
                    // Two nested draws bias the channel towards dark: the bound is 0-254 and the
                    // channel falls below it, so a bound of 100 gives 0-99 and a bound of 0 gives
                    // 0.
                    red = rn.Next(red_temp);

                    red_temp = rn.Next(255);
                    green = rn.Next(red_temp);
                    
                    red_temp = rn.Next(255);
                    blue = rn.Next(red_temp);

                    // 주위 여백을 20픽셀까지만 주어서 글씨 모양이 심하게 바뀌지 않도록 처리한다.
                    MarginL = rn.Next(20);
                    // The inner draw stays below the outer one, so each margin lands between 0 and
                    // -18; an outer draw of 0 gives 0.
                    MarginL = rn.Next(MarginL) * -1;

                    MarginT = rn.Next(20);
                    MarginT = rn.Next(MarginT) * -1;

                    MarginR = rn.Next(20);
                    MarginR = rn.Next(MarginR) * -1;

                    MarginB = rn.Next(20);
                    MarginB = rn.Next(MarginB) * -1;

                    // 글씨 각도를 -20~20도 내로 제한시킨다.
                    AngD = rn.Next(40) - 20;

                    
                    if (i == 0) {
                        text1.Text = a.ToString();
                        text1.Margin = new System.Windows.Thickness(MarginL, MarginR, MarginT, MarginB);
                        // Alpha is fixed at 255, so the digit is fully opaque, and each channel is
                        // below 255, so it fits a byte.
                        text1.Foreground = new SolidColorBrush(Color.FromArgb(255, ((byte)(red)), ((byte)(green)), ((byte)(blue))));

                        // With no centre given, the text block turns about its top-left corner by
                        // -20 to 19 degrees.
                        RotateTransform tr1=new RotateTransform(AngD);
                        text1.RenderTransform = tr1;

                    } else if (i == 1) {
                        text2.Text = b.ToString();
                        text2.Margin = new System.Windows.Thickness(MarginL, MarginR, MarginT, MarginB);
                        text2.Foreground = new SolidColorBrush(Color.FromArgb(255, ((byte)(red)), ((byte)(green)), ((byte)(blue))));

                        RotateTransform tr2 = new RotateTransform(AngD);
                        text2.RenderTransform = tr2;
                        
                    } else if (i == 2) {
                        text3.Text = c.ToString();
                        text3.Margin = new System.Windows.Thickness(MarginL, MarginR, MarginT, MarginB);
                        text3.Foreground = new SolidColorBrush(Color.FromArgb(255, ((byte)(red)), ((byte)(green)), ((byte)(blue))));

                        RotateTransform tr3 = new RotateTransform(AngD);
                        text3.RenderTransform = tr3;
                        
                    } else if (i == 3) {
                        text4.Text = d.ToString();
                        text4.Margin = new System.Windows.Thickness(MarginL, MarginR, MarginT, MarginB);
                        text4.Foreground = new SolidColorBrush(Color.FromArgb(255, ((byte)(red)), ((byte)(green)), ((byte)(blue))));

                        RotateTransform tr4 = new RotateTransform(AngD);
                        text4.RenderTransform = tr4;
                        
                    }
                }

            }  catch (Exception) {

            }
        }



    }
}
