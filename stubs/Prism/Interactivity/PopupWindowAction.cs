// Stand-in for Prism's PopupWindowAction (Prism.Interactivity): shows a raised interaction request
// in a window.
using System.Windows;
using System.Windows.Interactivity;
using Prism.Interactivity.InteractionRequest;

namespace Prism.Interactivity
{
    /// <summary>
    /// Shows WindowContent in a window titled by the request's notification; a view model (or
    /// content) that is IInteractionRequestAware gets the notification and closes the window with
    /// FinishInteraction. The request's callback runs when the window closes.
    /// </summary>
    public class PopupWindowAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty WindowContentProperty =
            DependencyProperty.Register("WindowContent", typeof(FrameworkElement), typeof(PopupWindowAction), new PropertyMetadata(null));

        public static readonly DependencyProperty IsModalProperty =
            DependencyProperty.Register("IsModal", typeof(bool), typeof(PopupWindowAction), new PropertyMetadata(false));

        public static readonly DependencyProperty CenterOverAssociatedObjectProperty =
            DependencyProperty.Register("CenterOverAssociatedObject", typeof(bool), typeof(PopupWindowAction), new PropertyMetadata(false));

        public FrameworkElement WindowContent
        {
            get { return (FrameworkElement)GetValue(WindowContentProperty); }
            set { SetValue(WindowContentProperty, value); }
        }

        public bool IsModal
        {
            get { return (bool)GetValue(IsModalProperty); }
            set { SetValue(IsModalProperty, value); }
        }

        public bool CenterOverAssociatedObject
        {
            get { return (bool)GetValue(CenterOverAssociatedObjectProperty); }
            set { SetValue(CenterOverAssociatedObjectProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            if (!(parameter is InteractionRequestedEventArgs args))
            {
                return;
            }
            var window = new Window
            {
                Title = args.Context.Title,
                Content = WindowContent,
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = Window.GetWindow(AssociatedObject)
            };
            IInteractionRequestAware aware = WindowContent as IInteractionRequestAware ?? WindowContent?.DataContext as IInteractionRequestAware;
            if (aware != null)
            {
                aware.Notification = args.Context;
                aware.FinishInteraction = window.Close;
            }
            if (CenterOverAssociatedObject)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Loaded += (s, e) =>
                {
                    Point center = AssociatedObject.PointToScreen(new Point(AssociatedObject.ActualWidth / 2, AssociatedObject.ActualHeight / 2));
                    window.Left = center.X - window.ActualWidth / 2;
                    window.Top = center.Y - window.ActualHeight / 2;
                };
            }
            // The content is given back when the window closes, so the next request can show it.
            window.Closed += (s, e) =>
            {
                window.Content = null;
                args.Callback?.Invoke();
            };
            if (IsModal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }
    }
}
