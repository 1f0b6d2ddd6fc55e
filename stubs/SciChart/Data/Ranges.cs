// Stands in for the SciChart chart library: ranges (SciChart.Data.Model).
using System;

namespace SciChart.Data.Model
{
    /// <summary>A range with bounds of any comparable type, as axes and view models pass it.</summary>
    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        /// <summary>Max - Min, in the range's own type (int for IndexRange, double for DoubleRange).</summary>
        IComparable Diff { get; }
    }

    /// <summary>A range with typed bounds; set through IRange, values are converted to T.</summary>
    public abstract class RangeBase<T> : IRange where T : IComparable
    {
        protected RangeBase(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }
        public T Max { get; set; }

        protected abstract IComparable GetDiff();

        IComparable IRange.Min { get { return Min; } set { Min = (T)Convert.ChangeType(value, typeof(T)); } }
        IComparable IRange.Max { get { return Max; } set { Max = (T)Convert.ChangeType(value, typeof(T)); } }
        public IComparable Diff { get { return GetDiff(); } }
    }

    /// <summary>A range of point indexes, as category axes use it.</summary>
    public class IndexRange : RangeBase<int>
    {
        public IndexRange(int min, int max) : base(min, max) { }
        protected override IComparable GetDiff() { return Max - Min; }
    }

    public class DoubleRange : RangeBase<double>
    {
        public DoubleRange(double min, double max) : base(min, max) { }
        protected override IComparable GetDiff() { return Max - Min; }
    }

    /// <summary>A span of the day, as discontinuous calendars skip it.</summary>
    public class TimeSpanRange : RangeBase<TimeSpan>
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max) : base(min, max) { }
        protected override IComparable GetDiff() { return Max - Min; }
    }

    public static class RangeFactory
    {
        /// <summary>Makes a range of the given type from boxed bounds, converting them to its bound type.</summary>
        public static IRange NewRange(Type rangeType, IComparable min, IComparable max)
        {
            if (rangeType == typeof(IndexRange))
            {
                return new IndexRange(Convert.ToInt32(min), Convert.ToInt32(max));
            }
            if (rangeType == typeof(DoubleRange))
            {
                return new DoubleRange(Convert.ToDouble(min), Convert.ToDouble(max));
            }
            throw new NotSupportedException("No range of type " + rangeType);
        }
    }
}
