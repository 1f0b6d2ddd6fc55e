/*
 * Implements a button that cycles its content through an Items list. Each click advances
 * SelectedIndex and wraps to the first item, and the SelectedIndex change callback copies the
 * selected item into Content. Setting Content directly works the other way: a new object is
 * appended to Items, becomes selected and is announced through OnSelectionChanged. IsChecked
 * follows the index and is true only past the first item. Child elements declared in XAML go into
 * Items because Items is the content property.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WidgetsContainer.Views
{
    [System.Windows.Markup.ContentProperty("Items")]
    public class ContentChangeButton : Button, INotifyPropertyChanged
    {
        public static DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ContentChangeButton));
        public static DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<Object>), typeof(ContentChangeButton));
        /// <summary>
        /// SelectedIndex defaults to -1, which leaves Content empty, and SelectionChange runs
        /// whenever the index changes.
        /// </summary>
        public static DependencyProperty SelectIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ContentChangeButton), new PropertyMetadata(-1, SelectionChange));

        private static void SelectionChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            if (sender is ContentChangeButton changeToggleButton)
            {
                if (e.OldValue.Equals(e.NewValue))
                    return;
                // An index inside Items shows that item, while -1 or any out-of-range index clears
                // Content. IsChecked is true only for indexes above 0, so the first item reads as
                // unchecked.
                int index = (int)e.NewValue;
                if (index >= 0 && index < changeToggleButton.Items.Count)
                {
                    changeToggleButton.SetContent();
                }
                else
                {
                    changeToggleButton.Content = null;
                }
                changeToggleButton.IsChecked = index > 0;
            }
        }

        public event Action<ContentChangeButton, Object> OnSelectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectIndexProperty); }
            set { SetValue(SelectIndexProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public ObservableCollection<Object> Items
        {
            get
            {
                return GetValue(ItemsProperty) as ObservableCollection<Object>;
            }
            private set
            {
                SetValue(ItemsProperty, value);
                FirePropertyChanged("Items");
            }
        }

        static ContentChangeButton()
        {
            // Keys the default style to Button, so this control uses the ordinary button style and
            // template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentChangeButton), new FrameworkPropertyMetadata(typeof(Button)));
        }

        public ContentChangeButton()
            : base()
        {
            Cursor = Cursors.Hand;
            Items = new ObservableCollection<Object>();
            Loaded += ContentChangeToggleButton_Loaded;
            Click += ContentChangeToggleButton_Click;
        }

        private void ContentChangeToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, selects the first item when nothing is selected and items exist, for
            // example items declared in XAML.
            if (SelectedIndex == -1 && Items.Count != 0)
                SelectedIndex = 0;
        }

        /// <summary>
        /// Null content resets the index to -1. Any other content is appended to Items if it is new
        /// and then selected; the resulting SelectionChange assigns that same object back to
        /// Content.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (newContent == null)
            {
                SelectedIndex = -1;
                return;
            }
            if (!Items.Contains(newContent))
                Items.Add(newContent);
            SelectedIndex = Items.IndexOf(newContent);
            if (OnSelectionChanged != null)
                OnSelectionChanged(this, newContent);
        }

        private void SetContent()
        {
            Content = Items[SelectedIndex];
        }
        private void ContentChangeToggleButton_Click(object sender, RoutedEventArgs e)
        {
            MoveNext();
        }

        /// <summary>
        /// Advances by one and wraps around: with three items, index 2 moves to 0. With no items,
        /// the index becomes 0 and SelectionChange clears Content.
        /// </summary>
        private void MoveNext()
        {
            int next = SelectedIndex + 1;
            if (next < Items.Count)
                SelectedIndex++;
            else if (next < 0 || next >= Items.Count)
                SelectedIndex = 0;
        }

        private void FirePropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
