/*
 * Makes a Label behave like a button: a left press sets a flag, leaving the control clears it, and
 * a left release raises Click only while the flag is still set. A click therefore needs both press
 * and release on the control, with no exit in between.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FuturesMarketGrid.Controls
{
    /// <summary>
    /// Label을 사용자 컴트롤화 하기 위한 Class
    /// </summary>
    public class LabelStyleButton : Label
    {
        bool isDown = false;

        public event RoutedEventHandler Click;

        static LabelStyleButton()
        {
            // Points the default style key at Label, so the control takes Label's theme style
            // instead of looking for one keyed to this class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabelStyleButton),
                  new FrameworkPropertyMetadata(typeof(Label)));
        }


        public LabelStyleButton()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(LabelStyleButton_MouseLeftButtonDown);
            this.MouseLeave += new MouseEventHandler(LabelStyleButton_MouseLeave);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(LabelStyleButton_MouseLeftButtonUp);
            this.Cursor = Cursors.Hand;
        }

        private void LabelStyleButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDown = true;
        }

        private void LabelStyleButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDown)
            {
                if(Click != null)
                {
                    Click(this, e);
                }
            }

            isDown = false;
            // The release is marked handled whether or not Click fired, so it does not route any
            // further.
            e.Handled = true;

        }

        private void LabelStyleButton_MouseLeave(object sender, MouseEventArgs e)
        {
            isDown = false;
        }
    }
}
