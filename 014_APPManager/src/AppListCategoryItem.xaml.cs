/*
 * A category entry control that keeps its category string in the public cate field, which is empty
 * by default.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;
 
namespace APPManager
{
	/// <summary>
	/// AppListCategoryItem.xaml 的互動邏輯
	/// </summary>
	public partial class AppListCategoryItem : UserControl
	{
		public string cate = "";

		public AppListCategoryItem()
		{
			InitializeComponent();
		}
	}
}
