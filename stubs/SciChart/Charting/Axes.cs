// Stands in for the SciChart chart library: axes and label providers
// (SciChart.Charting.Visuals.Axes*). Axes are plain controls holding the settings they are given;
// nothing is drawn, so they have no pixel coordinates.
using System;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// Only Right and Left exist in this stub, unlike SciChart, whose AxisAlignment also offers Top
    /// and Bottom, so vertical layouts that name those values will not compile against it.
    /// </summary>
    public enum AxisAlignment
    {
        Right,
        Left,
    }

    /// <summary>
    /// This stub has only Never and Always, unlike SciChart, which also has Once.
    /// </summary>
    public enum AutoRange
    {
        Never,
        Always,
    }

    public interface IAxis
    {
        IRange VisibleRange { get; set; }
        /// <summary>Maps pixels to data values after a layout pass; null while the axis has none.</summary>
        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();
    }

    public abstract class AxisCore : Control, IAxis
    {
        public static readonly DependencyProperty IdProperty = Register<string>("Id");
        public static readonly DependencyProperty AxisAlignmentProperty = Register<AxisAlignment>("AxisAlignment");
        public static readonly DependencyProperty AutoRangeProperty = Register<AutoRange>("AutoRange");
        public static readonly DependencyProperty AutoTicksProperty = Register<bool>("AutoTicks");
        public static readonly DependencyProperty DrawMinorGridLinesProperty = Register<bool>("DrawMinorGridLines");
        public static readonly DependencyProperty MinorsPerMajorProperty = Register<int>("MinorsPerMajor");
        public static readonly DependencyProperty MaxAutoTicksProperty = Register<int>("MaxAutoTicks");
        public static readonly DependencyProperty GrowByProperty = Register<IRange>("GrowBy");
        public static readonly DependencyProperty VisibleRangeProperty = Register<IRange>("VisibleRange", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault);
        public static readonly DependencyProperty VisibleRangeLimitProperty = Register<IRange>("VisibleRangeLimit");
        public static readonly DependencyProperty TextFormattingProperty = Register<string>("TextFormatting");
        public static readonly DependencyProperty CursorTextFormattingProperty = Register<string>("CursorTextFormatting");
        public static readonly DependencyProperty LabelProviderProperty = Register<LabelProviderBase>("LabelProvider");

        /// <summary>
        /// Each property starts at default(T) here (false, zero, null or the first enum member),
        /// unlike SciChart, which gives some of them other starting values, such as AutoTicks being
        /// true.
        /// </summary>
        private static DependencyProperty Register<T>(string name,
            FrameworkPropertyMetadataOptions options = FrameworkPropertyMetadataOptions.None)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(AxisCore), new FrameworkPropertyMetadata(default(T), options));
        }

        public string Id { get { return (string)GetValue(IdProperty); } set { SetValue(IdProperty, value); } }
        public AxisAlignment AxisAlignment { get { return (AxisAlignment)GetValue(AxisAlignmentProperty); } set { SetValue(AxisAlignmentProperty, value); } }
        public AutoRange AutoRange { get { return (AutoRange)GetValue(AutoRangeProperty); } set { SetValue(AutoRangeProperty, value); } }
        public bool AutoTicks { get { return (bool)GetValue(AutoTicksProperty); } set { SetValue(AutoTicksProperty, value); } }
        public bool DrawMinorGridLines { get { return (bool)GetValue(DrawMinorGridLinesProperty); } set { SetValue(DrawMinorGridLinesProperty, value); } }
        public int MinorsPerMajor { get { return (int)GetValue(MinorsPerMajorProperty); } set { SetValue(MinorsPerMajorProperty, value); } }
        public int MaxAutoTicks { get { return (int)GetValue(MaxAutoTicksProperty); } set { SetValue(MaxAutoTicksProperty, value); } }
        public IRange GrowBy { get { return (IRange)GetValue(GrowByProperty); } set { SetValue(GrowByProperty, value); } }
        public IRange VisibleRange { get { return (IRange)GetValue(VisibleRangeProperty); } set { SetValue(VisibleRangeProperty, value); } }
        public IRange VisibleRangeLimit { get { return (IRange)GetValue(VisibleRangeLimitProperty); } set { SetValue(VisibleRangeLimitProperty, value); } }
        public string TextFormatting { get { return (string)GetValue(TextFormattingProperty); } set { SetValue(TextFormattingProperty, value); } }
        public string CursorTextFormatting { get { return (string)GetValue(CursorTextFormattingProperty); } set { SetValue(CursorTextFormattingProperty, value); } }
        public LabelProviderBase LabelProvider { get { return (LabelProviderBase)GetValue(LabelProviderProperty); } set { SetValue(LabelProviderProperty, value); } }

        /// <summary>Nothing is laid out or drawn, so there is no pixel mapping: null.</summary>
        public ICoordinateCalculator<double> GetCurrentCoordinateCalculator()
        {
            return null;
        }
    }

    public abstract class AxisBase : AxisCore
    {
    }

    public class NumericAxis : AxisBase
    {
    }

    public class DateTimeAxis : AxisBase
    {
    }

    /// <summary>A date axis that places points by index, so gaps in time take no room.</summary>
    public class CategoryDateTimeAxis : AxisBase
    {
    }
}

namespace SciChart.Charting.Visuals.Axes.LogarithmicAxis
{
    public class LogarithmicNumericAxis : AxisBase
    {
        public static readonly DependencyProperty LogarithmicBaseProperty = DependencyProperty.Register(
            "LogarithmicBase", typeof(double), typeof(LogarithmicNumericAxis), new PropertyMetadata(10d));

        public double LogarithmicBase { get { return (double)GetValue(LogarithmicBaseProperty); } set { SetValue(LogarithmicBaseProperty, value); } }
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>Turns axis values into label text; the parts write their own by overriding.</summary>
    public abstract class LabelProviderBase
    {
        /// <summary>Called before an axis draws its labels.</summary>
        public virtual void OnBeginAxisDraw()
        {
        }

        public abstract string FormatLabel(IComparable dataValue);

        /// <summary>The text of the cursor label; the axis label unless overridden.</summary>
        public virtual string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}
