// Stand-in for Xceed.Wpf.Toolkit's ColorPicker and ColorItem: a swatch button that opens a list of
// standard and available colours; picking one sets SelectedColor and raises SelectedColorChanged.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A colour with the name shown for it.</summary>
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// The theme's template shows the selected colour on a toggle button (PART_Toggle); while it is
    /// checked a popup lists StandardColors and AvailableColors (PART_StandardColors,
    /// PART_AvailableColors).
    /// </summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty AvailableColorsProperty = DependencyProperty.Register(
            "AvailableColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public static readonly DependencyProperty StandardColorsProperty = DependencyProperty.Register(
            "StandardColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private ToggleButton toggle;
        private Selector standardList;
        private Selector availableList;

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public ColorPicker()
        {
            // Both lists start empty in this stub, unlike Xceed's ColorPicker, which fills
            // StandardColors and AvailableColors with preset colours.
            SetCurrentValue(AvailableColorsProperty, new ObservableCollection<ColorItem>());
            SetCurrentValue(StandardColorsProperty, new ObservableCollection<ColorItem>());
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get { return (ObservableCollection<ColorItem>)GetValue(AvailableColorsProperty); }
            set { SetValue(AvailableColorsProperty, value); }
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get { return (ObservableCollection<ColorItem>)GetValue(StandardColorsProperty); }
            set { SetValue(StandardColorsProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            if (standardList != null)
                standardList.SelectionChanged -= List_SelectionChanged;
            if (availableList != null)
                availableList.SelectionChanged -= List_SelectionChanged;
            base.OnApplyTemplate();
            toggle = GetTemplateChild("PART_Toggle") as ToggleButton;
            standardList = GetTemplateChild("PART_StandardColors") as Selector;
            availableList = GetTemplateChild("PART_AvailableColors") as Selector;
            if (standardList != null)
                standardList.SelectionChanged += List_SelectionChanged;
            if (availableList != null)
                availableList.SelectionChanged += List_SelectionChanged;
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Selector list = (Selector)sender;
            ColorItem item = list.SelectedItem as ColorItem;
            if (item == null)
                return;
            // Xceed's ColorPicker also adds a picked colour to its RecentColors list; this stub
            // has no such list and keeps no record of earlier picks.
            SetCurrentValue(SelectedColorProperty, item.Color);
            if (toggle != null)
                toggle.IsChecked = false;
            // Cleared so that picking the same colour again is seen as a new choice.
            list.SelectedItem = null;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RoutedPropertyChangedEventArgs<Color?> args = new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue);
            args.RoutedEvent = SelectedColorChangedEvent;
            ((ColorPicker)d).RaiseEvent(args);
        }
    }
}
