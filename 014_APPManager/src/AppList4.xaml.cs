/*
 * Code-behind for a list view that adds no behavior of its own; the constructor only loads the
 * components declared in its markup.
 */
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;

namespace APPManager
{
	/// <summary>
	/// AppList.xaml 的互動邏輯
	/// </summary>
	public partial class AppList4 : UserControl
	{
		public AppList4()
		{
			InitializeComponent();
        }
	}
}
