/*
 * Lists each "name:culture" pair from AppCultures as a LanguageItem and checks the one whose
 * culture equals the stored AppCulture. If AppCulture is not stored, Prop.AppCulture is used.
 */
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>The language page: one LanguageItem per culture the launcher ships (AppCultures, "name:culture" pairs).</summary>
    public class Language : UserControl
    {
        public StackPanel stackPanel1 = new StackPanel();

        public Language()
        {
            string current = Func.GetAppGlobalPermanentData("AppCulture", Prop.AppCulture, false);
            foreach (string pair in Func.GetAppGlobalPermanentData("AppCultures", "English:en-US,繁體中文:zh-CHT,简体中文:zh-CHS").Split(','))
            {
                string[] parts = pair.Split(':');
                // A pair without exactly one colon, such as "English" or "a:b:c", is skipped
                // instead of failing.
                if (parts.Length != 2)
                {
                    continue;
                }
                LanguageItem item = new LanguageItem(parts[0], parts[1]);
                item.radio.IsChecked = parts[1] == current;
                stackPanel1.Children.Add(item);
            }
            Content = new ScrollViewer { Content = stackPanel1 };
        }
    }
}
