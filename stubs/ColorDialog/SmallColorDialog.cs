// Stands in for the ColorDialog library: SmallColorDialog, a small modal window that picks a
// colour. Written plainly: a palette of swatches and the two buttons; ShowDialog is true when the
// user confirms, and SelectedColor holds the swatch picked (the starting colour otherwise).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ColorDialog
{
    public class SmallColorDialog : Window
    {
        private static readonly Color[] Palette =
        {
            Colors.White, Colors.Silver, Colors.Gray, Colors.Black, Colors.Red, Colors.OrangeRed, Colors.Orange, Colors.Gold,
            Colors.Yellow, Colors.YellowGreen, Colors.LimeGreen, Colors.Green, Colors.Teal, Colors.Cyan, Colors.DeepSkyBlue, Colors.DodgerBlue,
            Colors.Blue, Colors.Navy, Colors.BlueViolet, Colors.Purple, Colors.Magenta, Colors.HotPink, Colors.Pink, Colors.Brown
        };

        private readonly Border m_objPreview = new Border { Height = 20, Margin = new Thickness(4), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        private readonly Button m_objOk = new Button { MinWidth = 70, Margin = new Thickness(4), IsDefault = true, Content = "OK" };
        private readonly Button m_objCancel = new Button { MinWidth = 70, Margin = new Thickness(4), IsCancel = true, Content = "Cancel" };

        public SmallColorDialog(Color objColor)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current?.MainWindow;

            UniformGrid objSwatches = new UniformGrid { Columns = 8, Margin = new Thickness(4) };
            foreach (Color objSwatch in Palette)
            {
                Button objButton = new Button { Width = 22, Height = 22, Margin = new Thickness(1), Background = new SolidColorBrush(objSwatch) };
                objButton.Click += (s, e) => SetSelected(objSwatch);
                objSwatches.Children.Add(objButton);
            }
            m_objOk.Click += (s, e) => DialogResult = true;

            StackPanel objButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            objButtons.Children.Add(m_objOk);
            objButtons.Children.Add(m_objCancel);
            StackPanel objRoot = new StackPanel();
            objRoot.Children.Add(objSwatches);
            objRoot.Children.Add(m_objPreview);
            objRoot.Children.Add(objButtons);
            Content = objRoot;

            SetSelected(objColor);
        }

        public Color SelectedColor { get; private set; }

        /// <summary>The texts of the confirm and cancel buttons and of the title.</summary>
        public void SetLanguage(string strDetermine, string strCancel, string strTitle)
        {
            m_objOk.Content = strDetermine;
            m_objCancel.Content = strCancel;
            Title = strTitle;
        }

        private void SetSelected(Color objColor)
        {
            SelectedColor = objColor;
            m_objPreview.Background = new SolidColorBrush(objColor);
        }
    }
}
