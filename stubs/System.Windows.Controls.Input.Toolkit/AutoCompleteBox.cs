// Stand-in for the toolkit's AutoCompleteBox (with AutoCompleteFilterMode, PopulatingEventArgs and
// RoutedPropertyChangingEventArgs<T>): a text box whose typing raises Populating and then drops
// down ItemsSource; picking an item sets SelectedItem and the text.
using System;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public enum AutoCompleteFilterMode
    {
        /// <summary>Every item of ItemsSource is offered (the caller filters in Populating).</summary>
        None
    }

    /// <summary>
    /// This stub's PopulatingEventArgs has no Cancel property, unlike the toolkit's, where a
    /// handler can cancel and later call PopulateComplete; here the drop-down opens or stays shut
    /// as soon as the Populating handlers return, according to whether ItemsSource then has items.
    /// </summary>
    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter)
        {
            Parameter = parameter;
        }

        /// <summary>The text typed so far.</summary>
        public string Parameter { get; private set; }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>
    /// This stub's RoutedPropertyChangingEventArgs has neither Cancel nor IsCancelable, unlike the
    /// toolkit's, so a DropDownClosing handler cannot keep the drop-down open.
    /// </summary>
    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangingEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    /// <summary>
    /// The theme's template holds the text box (named "Text"), a popup (PART_Popup) and the list in
    /// it (PART_SelectionAdapter, a Selector over ItemsSource shown with ItemTemplate). Typing
    /// clears SelectedItem; once the text has MinimumPrefixLength characters it raises Populating,
    /// whose handlers refill ItemsSource, and the drop-down opens while ItemsSource has items.
    /// Clicking an item (or Enter on it) selects it: SelectedItem is set, the text becomes the
    /// item's ValueMemberPath value and the drop-down closes. Whatever closes the drop-down (that,
    /// Escape, a click elsewhere, a text too short) raises DropDownClosing as it closes.
    /// </summary>
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate", typeof(DataTemplate), typeof(AutoCompleteBox));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// FilterMode defaults to None here, and None is the only value the enum offers, unlike the
        /// toolkit, where it defaults to StartsWith and also offers modes such as Contains; so this
        /// stub never filters ItemsSource itself, and every item the Populating handlers leave
        /// there is shown.
        /// </summary>
        public static readonly DependencyProperty FilterModeProperty = DependencyProperty.Register(
            "FilterMode", typeof(AutoCompleteFilterMode), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(AutoCompleteFilterMode.None));

        public static readonly DependencyProperty MinimumPrefixLengthProperty = DependencyProperty.Register(
            "MinimumPrefixLength", typeof(int), typeof(AutoCompleteBox), new FrameworkPropertyMetadata(1));

        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register(
            "ValueMemberPath", typeof(string), typeof(AutoCompleteBox));

        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
            "TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

        public static readonly RoutedEvent PopulatingEvent = EventManager.RegisterRoutedEvent(
            "Populating", RoutingStrategy.Bubble, typeof(PopulatingEventHandler), typeof(AutoCompleteBox));

        public static readonly RoutedEvent DropDownClosingEvent = EventManager.RegisterRoutedEvent(
            "DropDownClosing", RoutingStrategy.Bubble, typeof(RoutedPropertyChangingEventHandler<bool>), typeof(AutoCompleteBox));

        private Popup popup;
        private Selector selectionAdapter;
        private bool settingText;

        static AutoCompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteBox), new FrameworkPropertyMetadata(typeof(AutoCompleteBox)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public AutoCompleteFilterMode FilterMode
        {
            get { return (AutoCompleteFilterMode)GetValue(FilterModeProperty); }
            set { SetValue(FilterModeProperty, value); }
        }

        public int MinimumPrefixLength
        {
            get { return (int)GetValue(MinimumPrefixLengthProperty); }
            set { SetValue(MinimumPrefixLengthProperty, value); }
        }

        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event PopulatingEventHandler Populating
        {
            add { AddHandler(PopulatingEvent, value); }
            remove { RemoveHandler(PopulatingEvent, value); }
        }

        public event RoutedPropertyChangingEventHandler<bool> DropDownClosing
        {
            add { AddHandler(DropDownClosingEvent, value); }
            remove { RemoveHandler(DropDownClosingEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            if (popup != null)
                popup.Closed -= Popup_Closed;
            if (selectionAdapter != null)
            {
                selectionAdapter.PreviewMouseLeftButtonUp -= Adapter_PreviewMouseLeftButtonUp;
                selectionAdapter.PreviewKeyDown -= Adapter_PreviewKeyDown;
            }
            base.OnApplyTemplate();
            popup = GetTemplateChild("PART_Popup") as Popup;
            if (popup != null)
                popup.Closed += Popup_Closed;
            selectionAdapter = GetTemplateChild("PART_SelectionAdapter") as Selector;
            if (selectionAdapter != null)
            {
                selectionAdapter.PreviewMouseLeftButtonUp += Adapter_PreviewMouseLeftButtonUp;
                selectionAdapter.PreviewKeyDown += Adapter_PreviewKeyDown;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || popup == null || !popup.IsOpen || selectionAdapter == null)
                return;
            if (e.Key == Key.Down && !selectionAdapter.IsKeyboardFocusWithin)
            {
                // Down from the text box moves into the list.
                selectionAdapter.SelectedIndex = 0;
                UIElement first = selectionAdapter.ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
                if (first != null)
                    first.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                popup.IsOpen = false;
                e.Handled = true;
            }
        }

        private void Adapter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (selectionAdapter.SelectedItem != null)
                Commit(selectionAdapter.SelectedItem);
        }

        private void Adapter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && selectionAdapter.SelectedItem != null)
            {
                Commit(selectionAdapter.SelectedItem);
                e.Handled = true;
            }
        }

        /// <summary>Selects the item, shows its value as the text and closes the drop-down.</summary>
        private void Commit(object item)
        {
            SetCurrentValue(SelectedItemProperty, item);
            settingText = true;
            try
            {
                SetCurrentValue(TextProperty, ValueOf(item));
            }
            finally
            {
                settingText = false;
            }
            SetDropDownOpen(false);
        }

        private string ValueOf(object item)
        {
            if (item == null)
                return string.Empty;
            if (string.IsNullOrEmpty(ValueMemberPath))
                return item.ToString();
            // Evaluated through a binding, as a property path over the item.
            TextBlock reader = new TextBlock();
            BindingOperations.SetBinding(reader, TextBlock.TextProperty, new Binding(ValueMemberPath) { Source = item });
            return reader.Text ?? string.Empty;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            box.RaiseEvent(new RoutedEventArgs(TextChangedEvent, box));
            if (box.settingText)
                return;
            box.SetCurrentValue(SelectedItemProperty, null);
            string text = (string)e.NewValue ?? string.Empty;
            if (text.Length < box.MinimumPrefixLength)
            {
                box.SetDropDownOpen(false);
                return;
            }
            PopulatingEventArgs args = new PopulatingEventArgs(text);
            args.RoutedEvent = PopulatingEvent;
            box.RaiseEvent(args);
            box.SetDropDownOpen(HasItems(box.ItemsSource));
        }

        private void SetDropDownOpen(bool open)
        {
            if (popup != null && popup.IsOpen != open)
                popup.IsOpen = open;
        }

        private static bool HasItems(IEnumerable items)
        {
            if (items == null)
                return false;
            IEnumerator enumerator = items.GetEnumerator();
            return enumerator.MoveNext();
        }

        /// <summary>
        /// DropDownClosing is raised from the popup's Closed event, after the popup has already
        /// shut, unlike the toolkit, which raises it before closing so that it can be cancelled.
        /// </summary>
        private void Popup_Closed(object sender, EventArgs e)
        {
            RoutedPropertyChangingEventArgs<bool> args = new RoutedPropertyChangingEventArgs<bool>(true, false);
            args.RoutedEvent = DropDownClosingEvent;
            RaiseEvent(args);
        }
    }
}
