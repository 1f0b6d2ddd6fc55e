// Stand-in for the up-down base of Xceed.Wpf.Toolkit (the common part of IntegerUpDown,
// DecimalUpDown, DoubleUpDown and DateTimeUpDown): a text box beside a ButtonSpinner whose value
// stays within Minimum and Maximum and which raises ValueChanged.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Holds a nullable value of T, kept within Minimum..Maximum by coercion, and its Text. The
    /// template's PART_Spinner (a ButtonSpinner) steps the value; PART_TextBox edits Text, which is
    /// parsed into Value as it is typed (an empty text gives a null Value, text that does not parse
    /// leaves Value as it was). Typed text is left as typed while the box has the focus; otherwise,
    /// and once the focus leaves, Text shows the value in FormatString.
    /// </summary>
    public abstract class UpDownBase<T> : Control where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceToRange));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(null, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T?), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(null, OnRangeChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(string.Empty, OnFormatChanged));

        public static readonly DependencyProperty ShowButtonSpinnerProperty = DependencyProperty.Register(
            "ShowButtonSpinner", typeof(bool), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(true));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private ButtonSpinner spinner;
        private bool syncing;
        private bool parsingText;

        protected UpDownBase(T minimum, T maximum)
        {
            SetCurrentValue(MinimumProperty, minimum);
            SetCurrentValue(MaximumProperty, maximum);
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public bool ShowButtonSpinner
        {
            get { return (bool)GetValue(ShowButtonSpinnerProperty); }
            set { SetValue(ShowButtonSpinnerProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>The value one step up or down from the given one.</summary>
        protected abstract T Step(T value, bool up);

        protected abstract bool TryParse(string text, out T value);

        protected abstract string FormatValue(T value);

        public override void OnApplyTemplate()
        {
            if (spinner != null)
                spinner.Spin -= Spinner_Spin;
            base.OnApplyTemplate();
            spinner = GetTemplateChild("PART_Spinner") as ButtonSpinner;
            if (spinner != null)
                spinner.Spin += Spinner_Spin;
        }

        private void Spinner_Spin(object sender, SpinEventArgs e)
        {
            if (IsEnabled)
                DoStep(e.Direction == SpinDirection.Increase);
        }

        /// <summary>
        /// Steps the value; an empty box steps from the default of T kept within the range. The
        /// result is kept within the range too.
        /// </summary>
        protected void DoStep(bool up)
        {
            // From an empty box this stub steps once from the default of T kept within the range,
            // so an IntegerUpDown with Increment 1 goes from empty to 1. Xceed's up-downs instead
            // set that default value itself on the first spin, without stepping.
            T start;
            if (Value.HasValue)
                start = Value.Value;
            else
                start = (T)CoerceToRange(this, (T?)default(T));
            SetCurrentValue(ValueProperty, (T?)Step(start, up));
        }

        private static object CoerceToRange(DependencyObject d, object baseValue)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            T? value = (T?)baseValue;
            if (!value.HasValue)
                return baseValue;
            T result = value.Value;
            if (upDown.Maximum.HasValue && result.CompareTo(upDown.Maximum.Value) > 0)
                result = upDown.Maximum.Value;
            if (upDown.Minimum.HasValue && result.CompareTo(upDown.Minimum.Value) < 0)
                result = upDown.Minimum.Value;
            return (T?)result;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            if (!upDown.parsingText)
                upDown.SyncTextFromValue();
            RoutedPropertyChangedEventArgs<object> args = new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue);
            args.RoutedEvent = ValueChangedEvent;
            upDown.RaiseEvent(args);
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpDownBase<T>)d).SyncTextFromValue();
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            if (upDown.syncing)
                return;
            string text = ((string)e.NewValue ?? string.Empty).Trim();
            T parsed;
            upDown.parsingText = true;
            try
            {
                if (text.Length == 0)
                    upDown.SetCurrentValue(ValueProperty, null);
                else if (upDown.TryParse(text, out parsed))
                    upDown.SetCurrentValue(ValueProperty, (T?)parsed);
            }
            finally
            {
                upDown.parsingText = false;
            }
            if (!upDown.IsKeyboardFocusWithin)
                upDown.SyncTextFromValue();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue)
                SyncTextFromValue();
        }

        protected void SyncTextFromValue()
        {
            syncing = true;
            try
            {
                SetCurrentValue(TextProperty, Value.HasValue ? FormatValue(Value.Value) : string.Empty);
            }
            finally
            {
                syncing = false;
            }
        }
    }

    /// <summary>An up-down over a number that steps by Increment.</summary>
    public abstract class NumericUpDown<T> : UpDownBase<T> where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T?), typeof(NumericUpDown<T>), new FrameworkPropertyMetadata(null));

        protected NumericUpDown(T minimum, T maximum, T increment)
            : base(minimum, maximum)
        {
            SetCurrentValue(IncrementProperty, increment);
        }

        public T? Increment
        {
            get { return (T?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        protected override T Step(T value, bool up)
        {
            if (!Increment.HasValue)
                return value;
            return up ? Add(value, Increment.Value) : Subtract(value, Increment.Value);
        }

        protected abstract T Add(T a, T b);

        protected abstract T Subtract(T a, T b);

        protected override string FormatValue(T value)
        {
            return value.ToString(string.IsNullOrEmpty(FormatString) ? null : FormatString, null);
        }
    }
}
