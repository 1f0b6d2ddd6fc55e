using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>One quote service as the quote account page keeps it.</summary>
    public class QuoteListItemEX
    {
        public string quoteid = "";
        public string quotename = "";
        public string loginid = "";
        public string group = "";
        public string brokerGroupName = "";
        public string greeksID = "";
        public int isBackup = 0;
        public int isDefault = 0;
        public int needpassword = 0;
        public int status = 0;
        public int memoCode = 0;
    }

    /// <summary>A category row of the quote account page (its group name).</summary>
    public class QuoteListCategoryItemEX : UserControl
    {
        public string cate = "";
        public TextBlock text = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4, 8, 4, 2) };

        public QuoteListCategoryItemEX()
        {
            Content = text;
        }
    }

    /// <summary>A broker group of quote services in a group: its services by broker group name.</summary>
    public class QuoteListGroupItemEX : UserControl
    {
        public string group;
        public string brokerGroupName;
        public string ServerAddress = "";
        public Dictionary<string, QuoteListItemEX> dict_brokerGroupName_quoteListItem = new Dictionary<string, QuoteListItemEX>();

        public QuoteListGroupItemEX(string group, string brokerGroupName)
        {
            this.group = group;
            this.brokerGroupName = brokerGroupName;
            Content = new TextBlock { Text = brokerGroupName, Margin = new Thickness(16, 2, 4, 2) };
        }
    }

    /// <summary>
    /// The header of a quote group on the quote account page: its broker groups; a click opens
    /// the group's services (QuoteInfoPageEX).
    /// </summary>
    public class QuoteListHeader : UserControl
    {
        public string group;
        public Dictionary<string, QuoteListGroupItemEX> dict_quoteListGroupItem = new Dictionary<string, QuoteListGroupItemEX>();
        private readonly StackPanel panel = new StackPanel();

        public QuoteListHeader(string group)
        {
            this.group = group;
            Content = panel;
            Cursor = Cursors.Hand;
            MouseLeftButtonUp += (s, e) => ShowInfoPage();
        }

        public void AddItem(QuoteListGroupItemEX item)
        {
            dict_quoteListGroupItem[item.brokerGroupName] = item;
            panel.Children.Clear();
            foreach (QuoteListGroupItemEX groupItem in dict_quoteListGroupItem.Values.ToList())
            {
                panel.Children.Add(groupItem);
            }
        }

        private void ShowInfoPage()
        {
            if (QuoteInfoPageEX.self == null)
            {
                new QuoteInfoPageEX();
            }
            QuoteInfoPageEX.self.group = group;
            QuoteInfoPageEX.self.UpdateAccountInfo();
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                SystemSettingPage.self.Context.Content = QuoteInfoPageEX.self;
            }
            else
            {
                MainContent.self.Context.Content = QuoteInfoPageEX.self;
            }
        }
    }

    /// <summary>Signs in to a quote service that needs an ID and password (the group's first service).</summary>
    public class QuoteLoginWindowEX : Window
    {
        public QuoteLoginWindowEX(QuoteListGroupItemEX groupItem)
        {
            TextBox id = new TextBox();
            PasswordBox password = new PasswordBox();
            QuoteListItemEX item = groupItem.dict_brokerGroupName_quoteListItem.Values.FirstOrDefault();
            if (item != null)
            {
                id.Text = item.loginid;
            }
            Button ok = new Button { Content = Func.GetResource("APPM.k933", "OK").ToString(), IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) =>
            {
                if (item != null)
                {
                    MainContent.QuoteAccountAPI.LoginEX(item.quoteid, id.Text.Trim(), password.Password, 1);
                }
                DialogResult = true;
            };
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = groupItem.brokerGroupName, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = "ID" });
            panel.Children.Add(id);
            panel.Children.Add(new TextBlock { Text = "Password" });
            panel.Children.Add(password);
            panel.Children.Add(ok);
            Content = panel;
            Title = Func.GetResource("App.Name", "").ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 280;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
