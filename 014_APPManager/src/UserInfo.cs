using System.Windows.Controls;

namespace APPManager
{
    /// <summary>The signed-in member's ID as a page shows it (the pages that show it create it).</summary>
    public class UserInfo : UserControl
    {
        public static UserInfo self = null;

        private readonly TextBlock text_id = new TextBlock();

        public UserInfo()
        {
            self = this;
            Content = text_id;
        }

        public void ChangeLoginID(string loginId)
        {
            text_id.Text = loginId;
        }
    }
}
