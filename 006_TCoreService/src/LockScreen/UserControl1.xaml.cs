// Written for part 006 (no file holds namespace LockScreen): the lock overlay MemberListener lays over the main window while the server has stopped the app (COMMAND_RPT_TO_APP_STOP).
using I4Framework;
using System.Windows.Controls;

namespace LockScreen
{
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
            Message.Text = Func.GetResource("LockScreen_Message", "Locked by TCore.").ToString();
        }
    }
}
