/*
 * Shows a dismissible window whose checkbox stores the ShowTeachWindow common property and whose
 * OK button closes it and clears MainContent.teachWin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Timers;
using System.Windows.Threading;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using I4Framework;


namespace APPManager
{
    public partial class TeachWindow : Window
    {
        public TeachWindow()
        {
            InitializeComponent();
            btn_ok.Click += Btn_ok_Click;
            checkbox.Click += Checkbox_Click;
        }

        /// <summary>
        /// Checking the box stores "0" and unchecking it stores "1", so the stored value is the
        /// opposite of the box state.
        /// </summary>
        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            if(checkbox.IsChecked == true)
            {
                Func.SetAppCommonProperty("ShowTeachWindow", "0", false);
            }
            else

            {
                Func.SetAppCommonProperty("ShowTeachWindow", "1", false);
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Clears the shared reference so it no longer points at the closed window, then forces
            // a garbage collection.
            MainContent.teachWin = null;
            GC.Collect();
        }
    }
}
