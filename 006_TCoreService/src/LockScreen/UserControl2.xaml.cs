// Written for part 006 (no file holds namespace LockScreen): the overlay MemberListener lays over the main window when the launcher force-updates this app (AppManager_Command FOCUS_APP).
using I4Framework;
using System.Windows.Controls;

namespace LockScreen
{
    public partial class UserControl2 : UserControl
    {
        public UserControl2()
        {
            InitializeComponent();
            Message.Text = Func.GetResource("LockScreen_Message2", "This app is in use by TCore.").ToString();
        }
    }
}
