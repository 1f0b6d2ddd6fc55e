/*
 * Shows a class-name entry whose text, when left-clicked, opens the link held in the control's Tag
 * with the current locale appended, through AppList3.self.OpenLink. Failures are logged rather
 * than thrown.
 */
using I4Framework;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using static I4Framework.Define;

namespace APPManager {
    /// <summary>
    /// ClassItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ClassItem : UserControl {
        public ClassItem() {
            InitializeComponent();

            this.text_className.MouseLeftButtonUp += Text_className_MouseLeftButtonUp;
        }

        private void Text_className_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                // Nothing happens while Tag is unset.
                if(this.Tag != null && sender is TextBlock) {
                    AppList3.self.OpenLink(this.Tag.ToString()+ "&locale="+ MainContent.url_locale);
                }
            }catch(Exception ex) {
                Func.SystemLogger(LogStatus.FAIL, this, ex.Message +Environment.NewLine+ ex.StackTrace);
            }
        }
    }
}
