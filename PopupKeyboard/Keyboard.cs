/*
 * Builds the popup and its key panel once in the constructor, and Reload fills the panel with
 * buttons. Each button's Click raises OnKeyClick with a fixed string, while OpenKeyboard,
 * CloseKeyboard and isOpen only set or read the popup's IsOpen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PopupKeyboard
{
    /// <summary>
    /// An on-screen keyboard that opens under a password or text box. A key press raises
    /// OnKeyClick with the key's character, or with "back", "clear" or "return"; the owner of
    /// the box applies it (so typed text never passes through the system keyboard).
    /// </summary>
    public class Keyboard
    {
        public delegate void KeyClickDelegate(object sender, string s);

        public event KeyClickDelegate OnKeyClick;

        /// <summary>
        /// Ten digits, then 26 letters: each becomes a key whose caption and reported string are
        /// the same lowercase character, and there is no shift key.
        /// </summary>
        private const string Keys = "1234567890qwertyuiopasdfghjklzxcvbnm";

        private readonly Popup popup;
        private readonly WrapPanel panel;
        private readonly bool isDark;

        public Keyboard(FrameworkElement target, bool isDark)
        {
            this.isDark = isDark;
            // 340 pixels hold exactly ten key slots of 34 (30 wide plus 2 and 2 margin), so rows
            // break as 1234567890, qwertyuiop, asdfghjklz, then xcvbnm with Back and Clear, and
            // Enter wraps alone.
            panel = new WrapPanel { Width = 10 * 34 + 8, Margin = new Thickness(4) };
            Border border = new Border
            {
                Child = panel,
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Gray,
                Background = isDark ? new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x30)) : Brushes.WhiteSmoke
            };
            // StaysOpen true keeps the popup open when the user clicks elsewhere; only
            // CloseKeyboard closes it.
            popup = new Popup
            {
                Child = border,
                PlacementTarget = target,
                Placement = PlacementMode.Bottom,
                StaysOpen = true
            };
            Reload();
        }

        public bool isOpen
        {
            get { return popup.IsOpen; }
        }

        public void OpenKeyboard()
        {
            popup.IsOpen = true;
        }

        public void CloseKeyboard()
        {
            popup.IsOpen = false;
        }

        /// <summary>Lays the keys out again.</summary>
        public void Reload()
        {
            panel.Children.Clear();
            foreach (char c in Keys)
            {
                AddKey(c.ToString(), c.ToString(), 30);
            }
            AddKey("back", "Back", 64);
            AddKey("clear", "Clear", 64);
            AddKey("return", "Enter", 64);
        }

        private void AddKey(string key, string caption, double width)
        {
            // Focusable false keeps keyboard focus in the box being typed into when a key is
            // clicked.
            Button button = new Button
            {
                Content = caption,
                Width = width,
                Height = 30,
                Margin = new Thickness(2),
                Focusable = false,
                Foreground = isDark ? Brushes.White : Brushes.Black,
                Background = isDark ? new SolidColorBrush(Color.FromRgb(0x3F, 0x3F, 0x46)) : Brushes.White
            };
            // The lambda captures key, so each button reports its own string; with no subscriber
            // nothing happens.
            button.Click += (sender, e) => OnKeyClick?.Invoke(this, key);
            panel.Children.Add(button);
        }
    }
}
