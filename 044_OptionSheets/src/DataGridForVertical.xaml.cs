using I4Framework;

using System.Windows;
using System.Windows.Controls;

// 001's sheet (OptionSheets.dll) builds on this class and sets its named parts.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("OptionSheets")]



namespace OptionSheets
{
    /// <summary>
    /// DataGridForVertical.xaml 的交互逻辑
    /// </summary>
    public partial class DataGridForVertical : UserControl
    {
        /// <summary>
        /// Text blocks share the one m_qtvd instance; the field initializer runs before this body,
        /// so it is never null here. Replacing m_qtvd later does not rebind them.
        /// </summary>
        public DataGridForVertical()
        {
            InitializeComponent();
            Leftdate_TextBlock.DataContext = m_qtvd;
            Month_TextBlock.DataContext = m_qtvd;
            IV_TextBlock.DataContext = m_qtvd;
            EnddateTextBlock.DataContext = m_qtvd;
            IVDetail_TextBlock.DataContext = m_qtvd;

        }
        public QuoteTableVerticalData m_qtvd = new QuoteTableVerticalData();
    }

   
}
