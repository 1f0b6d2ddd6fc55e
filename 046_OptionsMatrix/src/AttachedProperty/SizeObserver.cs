/*
 * Mirrors an element's rendered size into two bindable attached properties, ObservedWidth and
 * ObservedHeight, whose values come from ActualWidth and ActualHeight. Setting Observe to true
 * hooks SizeChanged, Unloaded and Loaded and copies the current size at once. Setting it to false
 * detaches SizeChanged. When the element unloads and no longer sits in a window, both SizeChanged
 * and Unloaded are detached. A later Loaded with Observe still true attaches them again. All
 * handlers are static methods, and each one works on the sender, so one set of handlers serves
 * every observed element.
 */
using System.Windows;

namespace OptionsMatrix.AttachedProperty
{
	public static class SizeObserver
	{
		/// <summary>
		/// The change callback does all the hooking. The bool default is false, so no element is
		/// watched until Observe is set to true.
		/// </summary>
		public static readonly DependencyProperty ObserveProperty =
			DependencyProperty.RegisterAttached("Observe",
				typeof(bool),
				typeof(SizeObserver),
				new FrameworkPropertyMetadata(OnObserveChanged));

		/// <summary>
		/// Holds 0 until the first update copies ActualWidth here. ObservedHeightProperty works the
		/// same way for ActualHeight.
		/// </summary>
		public static readonly DependencyProperty ObservedWidthProperty =
			DependencyProperty.RegisterAttached("ObservedWidth",
				typeof(double),
				typeof(SizeObserver));

		public static readonly DependencyProperty ObservedHeightProperty =
			DependencyProperty.RegisterAttached("ObservedHeight",
				typeof(double),
				typeof(SizeObserver));

		public static bool GetObserve(FrameworkElement frameworkElement) =>
			(bool)frameworkElement.GetValue(ObserveProperty);

		public static void SetObserve(FrameworkElement frameworkElement, bool observe) =>
			frameworkElement.SetValue(ObserveProperty, observe);

		public static double GetObservedWidth(FrameworkElement frameworkElement) =>
			(double)frameworkElement.GetValue(ObservedWidthProperty);

		public static void SetObservedWidth(FrameworkElement frameworkElement, double observedWidth) =>
			frameworkElement.SetValue(ObservedWidthProperty, observedWidth);

		public static double GetObservedHeight(FrameworkElement frameworkElement) =>
			(double)frameworkElement.GetValue(ObservedHeightProperty);

		public static void SetObservedHeight(FrameworkElement frameworkElement, double observedHeight) =>
			frameworkElement.SetValue(ObservedHeightProperty, observedHeight);

		private static void OnObserveChanged(DependencyObject dependencyObject,
			DependencyPropertyChangedEventArgs e)
		{
			// The cast throws InvalidCastException if Observe is set through SetValue on a
			// DependencyObject that is not a FrameworkElement.
			var frameworkElement = (FrameworkElement)dependencyObject;

			if ((bool)e.NewValue)
			{
				frameworkElement.SizeChanged += OnFrameworkElementSizeChanged;
                frameworkElement.Unloaded += FrameworkElement_Unloaded;
                // Removing before adding leaves at most one Loaded handler per element, even if
                // Observe is switched on more than once.
                frameworkElement.Loaded -= FrameworkElement_Loaded;
                frameworkElement.Loaded += FrameworkElement_Loaded;

                // Copying the size right away gives the observed values a real size before the
                // first SizeChanged arrives.
                UpdateObservedSizesForFrameworkElement(frameworkElement);
            }
			else
			{
				// Loaded stays hooked here, but FrameworkElement_Loaded checks GetObserve, so it
				// will not attach SizeChanged again while Observe is false.
				frameworkElement.SizeChanged -= OnFrameworkElementSizeChanged;
			}
		}

        private static void FrameworkElement_Unloaded(object sender, RoutedEventArgs e)
        {
            // A null window means the element has left the visual tree. If Unloaded fires while
            // the element is still inside a window, the subscriptions are kept.
            if (sender is FrameworkElement frameworkElement && Window.GetWindow(frameworkElement) is null)
            {
                frameworkElement.Unloaded -= FrameworkElement_Unloaded;
                frameworkElement.SizeChanged -= OnFrameworkElementSizeChanged;
            }
        }

        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement && GetObserve(frameworkElement))
            {
                // Each handler is removed before it is added, so reloading the same element never
                // stacks duplicate handlers.
                frameworkElement.SizeChanged -= OnFrameworkElementSizeChanged;
                frameworkElement.SizeChanged += OnFrameworkElementSizeChanged;
                frameworkElement.Unloaded -= FrameworkElement_Unloaded;
                frameworkElement.Unloaded += FrameworkElement_Unloaded;
                UpdateObservedSizesForFrameworkElement(frameworkElement);
            }
        }

        private static void OnFrameworkElementSizeChanged(object sender, SizeChangedEventArgs e) =>
			UpdateObservedSizesForFrameworkElement((FrameworkElement)sender);

		private static void UpdateObservedSizesForFrameworkElement(FrameworkElement frameworkElement)
		{
			// SetCurrentValue changes the effective value without replacing a binding or local
			// value set on the property, so a binding on ObservedWidth stays in place.
			frameworkElement.SetCurrentValue(ObservedWidthProperty, frameworkElement.ActualWidth);
			frameworkElement.SetCurrentValue(ObservedHeightProperty, frameworkElement.ActualHeight);
		}
	}
}
