// Stand-in for Xceed.Wpf.Toolkit's IntegerUpDown, DecimalUpDown and DoubleUpDown: numeric
// up-downs over int, decimal and double (defaults: the type's full range, Increment 1).
using System;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : NumericUpDown<int>
    {
        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public IntegerUpDown()
            : base(int.MinValue, int.MaxValue, 1)
        {
        }

        protected override int Add(int a, int b)
        {
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)a + b));
        }

        protected override int Subtract(int a, int b)
        {
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)a - b));
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DecimalUpDown : NumericUpDown<decimal>
    {
        static DecimalUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(typeof(DecimalUpDown)));
        }

        public DecimalUpDown()
            : base(decimal.MinValue, decimal.MaxValue, 1m)
        {
        }

        protected override decimal Add(decimal a, decimal b)
        {
            try
            {
                return a + b;
            }
            catch (OverflowException)
            {
                return b > 0 ? decimal.MaxValue : decimal.MinValue;
            }
        }

        protected override decimal Subtract(decimal a, decimal b)
        {
            return Add(a, -b);
        }

        protected override bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
        static DoubleUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
        }

        public DoubleUpDown()
            : base(double.MinValue, double.MaxValue, 1d)
        {
        }

        protected override double Add(double a, double b)
        {
            return a + b;
        }

        protected override double Subtract(double a, double b)
        {
            return a - b;
        }

        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value);
        }
    }
}
