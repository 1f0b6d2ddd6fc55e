// Stands in for the SciChart chart library: data series (SciChart.Charting.Model.DataSeries).
// They hold and append the points they are given; nothing is drawn from them.
using System;
using System.Collections;
using System.Collections.Generic;
using SciChart.Charting.Extensions;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>Extra data a point may carry for palette providers.</summary>
    public interface IPointMetadata
    {
    }

    /// <summary>A series of X,Y points seen without its value types.</summary>
    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
        IList XValues { get; }
        IList YValues { get; }
        /// <summary>Smallest and largest X, or null while the series is empty.</summary>
        IComparable XMin { get; }
        IComparable XMax { get; }
        void Clear();
        /// <summary>Holds redraws until disposed; with nothing drawn it only marks the span.</summary>
        IDisposable SuspendUpdates();
    }

    public class XyDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();

        public string SeriesName { get; set; }
        /// <summary>Whether the X values may come out of order; held only, as nothing is drawn from them.</summary>
        public bool AcceptsUnsortedData { get; set; }
        public int Count { get { return _xValues.Count; } }
        public IList<TX> XValues { get { return _xValues; } }
        public IList<TY> YValues { get { return _yValues; } }
        IList IDataSeries.XValues { get { return _xValues; } }
        IList IDataSeries.YValues { get { return _yValues; } }
        public IComparable XMin { get { return _xValues.Minimum(); } }
        public IComparable XMax { get { return _xValues.Maximum(); } }

        public void Append(TX x, TY y)
        {
            _xValues.Add(x);
            _yValues.Add(y);
        }

        /// <summary>Appends the pairs in order; the shorter list decides how many.</summary>
        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            using (var ex = x.GetEnumerator())
            using (var ey = y.GetEnumerator())
            {
                while (ex.MoveNext() && ey.MoveNext())
                {
                    Append(ex.Current, ey.Current);
                }
            }
        }

        /// <summary>Replaces the Y value of the point at an index.</summary>
        public void Update(int index, TY y)
        {
            _yValues[index] = y;
        }

        /// <summary>Replaces the Y value of the first point at X; an X the series lacks changes nothing.</summary>
        public void Update(TX x, TY y)
        {
            int index = _xValues.IndexOf(x);
            if (index >= 0)
            {
                _yValues[index] = y;
            }
        }

        public virtual void Clear()
        {
            _xValues.Clear();
            _yValues.Clear();
        }

        public IDisposable SuspendUpdates()
        {
            return new UpdateSuspender();
        }

        private sealed class UpdateSuspender : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    /// <summary>Open/high/low/close points; YValues holds the close values.</summary>
    public class OhlcDataSeries<TX, TY> : XyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TY> _openValues = new List<TY>();
        private readonly List<TY> _highValues = new List<TY>();
        private readonly List<TY> _lowValues = new List<TY>();

        public void Append(TX x, TY open, TY high, TY low, TY close)
        {
            _openValues.Add(open);
            _highValues.Add(high);
            _lowValues.Add(low);
            base.Append(x, close);
        }

        public override void Clear()
        {
            base.Clear();
            _openValues.Clear();
            _highValues.Clear();
            _lowValues.Clear();
        }
    }

    /// <summary>X,Y points with a third value each.</summary>
    public class XyzDataSeries<TX, TY, TZ> : XyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
        where TZ : IComparable
    {
        private readonly List<TZ> _zValues = new List<TZ>();

        public IList<TZ> ZValues { get { return _zValues; } }

        public void Append(TX x, TY y, TZ z)
        {
            _zValues.Add(z);
            base.Append(x, y);
        }

        public override void Clear()
        {
            base.Clear();
            _zValues.Clear();
        }
    }
}

namespace SciChart.Charting.Extensions
{
    internal static class ListExtensions
    {
        /// <summary>The smallest value (NaN left out), or null when there is none.</summary>
        internal static IComparable Minimum<T>(this IList<T> values) where T : IComparable
        {
            return Pick(values, -1);
        }

        /// <summary>The largest value (NaN left out), or null when there is none.</summary>
        internal static IComparable Maximum<T>(this IList<T> values) where T : IComparable
        {
            return Pick(values, 1);
        }

        private static IComparable Pick<T>(IList<T> values, int sign) where T : IComparable
        {
            IComparable best = null;
            foreach (T v in values)
            {
                if (v is double d && double.IsNaN(d))
                {
                    continue;
                }
                if (best == null || v.CompareTo(best) * sign > 0)
                {
                    best = v;
                }
            }
            return best;
        }
    }
}
