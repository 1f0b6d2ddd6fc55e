// Stand-in for Xceed.Wpf.Toolkit's Spinner, ButtonSpinner, SpinEventArgs and SpinDirection:
// a content control with an up and a down button that raises Spin with the direction pressed.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    /// <summary>
    /// A control that asks its owner to step a value up or down through the Spin event.
    /// </summary>
    public abstract class Spinner : ContentControl
    {
        public event EventHandler<SpinEventArgs> Spin;

        protected virtual void OnSpin(SpinEventArgs e)
        {
            EventHandler<SpinEventArgs> handler = Spin;
            if (handler != null)
                handler(this, e);
        }
    }

    /// <summary>
    /// A Spinner drawn as its content beside two repeat buttons (PART_IncreaseButton and
    /// PART_DecreaseButton in the theme). The Up and Down keys and the mouse wheel spin too.
    /// </summary>
    public class ButtonSpinner : Spinner
    {
        public static readonly DependencyProperty ShowButtonSpinnerProperty = DependencyProperty.Register(
            "ShowButtonSpinner", typeof(bool), typeof(ButtonSpinner), new FrameworkPropertyMetadata(true));

        private ButtonBase increaseButton;
        private ButtonBase decreaseButton;

        static ButtonSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(typeof(ButtonSpinner)));
        }

        public bool ShowButtonSpinner
        {
            get { return (bool)GetValue(ShowButtonSpinnerProperty); }
            set { SetValue(ShowButtonSpinnerProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (increaseButton != null)
                increaseButton.Click -= IncreaseButton_Click;
            if (decreaseButton != null)
                decreaseButton.Click -= DecreaseButton_Click;
            base.OnApplyTemplate();
            increaseButton = GetTemplateChild("PART_IncreaseButton") as ButtonBase;
            decreaseButton = GetTemplateChild("PART_DecreaseButton") as ButtonBase;
            if (increaseButton != null)
                increaseButton.Click += IncreaseButton_Click;
            if (decreaseButton != null)
                decreaseButton.Click += DecreaseButton_Click;
        }

        private void IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            OnSpin(new SpinEventArgs(SpinDirection.Increase));
        }

        private void DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            OnSpin(new SpinEventArgs(SpinDirection.Decrease));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled)
                return;
            if (e.Key == Key.Up)
            {
                OnSpin(new SpinEventArgs(SpinDirection.Increase));
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                OnSpin(new SpinEventArgs(SpinDirection.Decrease));
                e.Handled = true;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled || !IsKeyboardFocusWithin || e.Delta == 0)
                return;
            OnSpin(new SpinEventArgs(e.Delta > 0 ? SpinDirection.Increase : SpinDirection.Decrease));
            e.Handled = true;
        }
    }
}
