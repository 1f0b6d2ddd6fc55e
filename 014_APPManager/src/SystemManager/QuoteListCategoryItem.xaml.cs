/*
 * Loads a list entry's XAML and holds its category string in cate, which starts empty.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace APPManager.SystemManager
{
	/// <summary>
	/// QuoteListCategoryItem.xaml 的互動邏輯
	/// </summary>
	public partial class QuoteListCategoryItem : System.Windows.Controls.UserControl
    {
        public string cate = "";
		public QuoteListCategoryItem()
        {
			this.InitializeComponent();
		}
	}
}
