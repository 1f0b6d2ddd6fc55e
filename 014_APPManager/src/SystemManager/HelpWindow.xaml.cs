/*
 * Shows a reusable help window whose body is the shared page6 element from MainContent. Closing is
 * turned into hiding, so the same instance can be shown again. The template's close button and the
 * Escape key also hide it, and dragging the title bar moves it.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();

            if (Prop.MainWindow.IsLoaded)
                this.Icon = Prop.MainWindow.Icon;

            // A WPF element can have only one parent, so page6 must not be attached elsewhere when
            // this window is built.
            border.Child = MainContent.page6;

            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }
            // Wires the template parts after the style is chosen; a part the template has not
            // produced is skipped by the null checks.
            OnApplyTemplate();
            this.Closing += HelpWindow_Closing;
        }
        /// <summary>
        /// Cancels the close and hides instead, keeping the instance usable for later Show calls.
        /// </summary>
        void HelpWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btnClose = base.GetTemplateChild("PART_Close") as Button;
            if (null != btnClose)
            {
                btnClose.Click += btn_close_Click;
            }

            Border bdr = base.GetTemplateChild("PART_TITLEBAR") as Border;
            if (null != bdr)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, so the exception is logged
                // rather than propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_close_Click(null, null);
            }
        }
    }
 }
