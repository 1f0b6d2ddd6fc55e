/*
 * An adorner that draws one rectangle, filled by default with a live VisualBrush of the adorned
 * element and outlined with a pen. This lets a copy of the element follow wherever Rect is set
 * during a drag. All three dependency properties are registered with AffectsRender, so setting any
 * of them triggers a redraw.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WPF.MDI
{
    /// <summary>
    /// Adorner for creating a drag visual
    /// </summary>
    public sealed class DragAdorner : Adorner
    {
        /// <summary>
        /// The constructor replaces this transparent default with a brush showing the adorned
        /// element.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush",
                typeof(Brush),
                typeof(DragAdorner),
                new FrameworkPropertyMetadata(
                    Brushes.Transparent,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PenProperty =
            DependencyProperty.Register("Pen",
                typeof(Pen),
                typeof(DragAdorner),
                new FrameworkPropertyMetadata(
                    new Pen(Brushes.White, 2.0),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Rect.Empty draws nothing until a rectangle is assigned.
        /// </summary>
        public static readonly DependencyProperty RectProperty =
            DependencyProperty.Register("Rect",
                typeof(Rect),
                typeof(DragAdorner),
                new FrameworkPropertyMetadata(
                    Rect.Empty,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnRectChanged));

        public DragAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Stretch.None paints the element at its natural size instead of scaling it to Rect. A
            // Rect of a different size therefore crops or pads the image rather than distorting
            // it.
            Brush = new VisualBrush(adornedElement)
            {
                Stretch = Stretch.None
            };
        }

        public Brush Brush
        {
            get
            {
                return (Brush)GetValue(BrushProperty);
            }
            set
            {
                SetValue(BrushProperty, value);
            }
        }

        public Pen Pen
        {
            get
            {
                return (Pen)GetValue(PenProperty);
            }
            set
            {
                SetValue(PenProperty, value);
            }
        }

        public Rect Rect
        {
            get
            {
                return (Rect)GetValue(RectProperty);
            }
            set
            {
                SetValue(RectProperty, value);
            }
        }

        private static void OnRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = (DragAdorner)d;
            if (e.NewValue is Rect newRect)
            {
                adorner.Rect = newRect;
            }
        }

        /// <summary>
        /// Ignoring the incoming transform means Rect is interpreted in the adorner layer's
        /// coordinates, not relative to the adorned element.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            return Transform.Identity;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The pen stroke is centred on the rectangle's edges, so half of the default 2.0 width
            // falls outside Rect.
            drawingContext.DrawRectangle(Brush, Pen, Rect);
        }
    }
}
