/*
 * Builds the report form in code and leaves it to the caller to read the chosen item's tag, the
 * description text and attach_file_path. The combo box lists a placeholder first, whose empty tag
 * means no app was picked. It then lists the launcher, tagged "AppManager,<system name>,0", and
 * then each installed app, tagged "<appId>,<appName>,1". The appid argument can preselect an
 * entry, and msg fills the description. The Attach button stores the picked file's path and shows
 * it beside the button.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The form of an error report: the app it is about (the launcher itself, then every
    /// installed app; the item tags are "appid,appname,listAppFiles"), the user's description and
    /// an optional attached file. A report about an app that just stopped has it chosen and its
    /// message as the description.
    /// </summary>
    public class ErrorReport : UserControl
    {
        public ComboBox combobox_app = new ComboBox { Margin = new Thickness(0, 0, 0, 6) };
        public TextBox text_description = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        public string attach_file_path = "";

        public ErrorReport(string appid, string msg)
        {
            // Index 0 is this placeholder, so a caller that reads an empty tag knows the user
            // chose nothing.
            combobox_app.Items.Add(new ComboBoxItem { Content = Func.GetResource("APPM.k1801", "Select the app").ToString(), Tag = "" });
            combobox_app.Items.Add(new ComboBoxItem { Content = MainContent.TCSystemName, Tag = "AppManager," + MainContent.TCSystemName + ",0" });
            // ToList iterates a copy, so the loop does not run over the shared list itself.
            foreach (AppListItemSmall item in MainContent.list_appListItemSmall.ToList())
            {
                combobox_app.Items.Add(new ComboBoxItem { Content = item.appName, Tag = item.appId + "," + item.appName + ",1" });
            }
            combobox_app.SelectedIndex = 0;
            // The match is on the id plus a comma, so an id of "ab" does not select an app tagged
            // "abc,..."; passing "AppManager" selects the launcher entry.
            ComboBoxItem chosen = combobox_app.Items.Cast<ComboBoxItem>().FirstOrDefault(i => i.Tag.ToString().StartsWith(appid + ","));
            if (!string.IsNullOrEmpty(appid) && chosen != null)
            {
                combobox_app.SelectedItem = chosen;
            }
            // A null message leaves the description empty rather than failing.
            text_description.Text = msg ?? "";

            TextBlock attachment = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Button attach = new Button { Content = Func.GetResource("APPM.k1802", "Attach").ToString(), MinWidth = 70 };
            // Only an OK result replaces the path; cancelling the file dialog keeps any earlier
            // attachment.
            attach.Click += (s, e) =>
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    attach_file_path = dialog.FileName;
                    attachment.Text = attach_file_path;
                }
            };
            // The button is added first and docks left, and the path text fills the rest, cut off
            // with an ellipsis when too long.
            DockPanel attachRow = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
            attachRow.Children.Add(attach);
            attachRow.Children.Add(attachment);

            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(combobox_app);
            panel.Children.Add(text_description);
            panel.Children.Add(attachRow);
            Content = panel;
        }
    }
}
