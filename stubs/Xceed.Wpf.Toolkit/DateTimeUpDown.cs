// Stand-in for Xceed.Wpf.Toolkit's DateTimeUpDown and its DateTimeFormat: an up-down over a
// DateTime shown in the given format, stepping by the smallest unit that the format shows.
using System;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        /// <summary>FormatString (the general date and time pattern when it is empty).</summary>
        Custom,
        /// <summary>The culture's long time pattern.</summary>
        LongTime
    }

    public class DateTimeUpDown : UpDownBase<DateTime>
    {
        /// <summary>
        /// The default here is Custom, which shows the short date plus the long time when
        /// FormatString is empty; Xceed's DateTimeUpDown defaults to FullDateTime.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(DateTimeFormat), typeof(DateTimeUpDown),
            new FrameworkPropertyMetadata(DateTimeFormat.Custom, OnFormatChanged));

        static DateTimeUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimeUpDown), new FrameworkPropertyMetadata(typeof(DateTimeUpDown)));
        }

        public DateTimeUpDown()
            : base(DateTime.MinValue, DateTime.MaxValue)
        {
        }

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimeUpDown upDown = (DateTimeUpDown)d;
            upDown.SyncTextFromValue();
        }

        private string Pattern
        {
            get
            {
                DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
                if (Format == DateTimeFormat.LongTime)
                    return info.LongTimePattern;
                return string.IsNullOrEmpty(FormatString) ? info.ShortDatePattern + " " + info.LongTimePattern : FormatString;
            }
        }

        protected override string FormatValue(DateTime value)
        {
            return value.ToString(Pattern, CultureInfo.CurrentCulture);
        }

        protected override bool TryParse(string text, out DateTime value)
        {
            if (!DateTime.TryParseExact(text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out value)
                && !DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
                return false;
            // A time-only format keeps the date of the value it edits.
            if (Format == DateTimeFormat.LongTime && Value.HasValue)
                value = Value.Value.Date + value.TimeOfDay;
            return true;
        }

        /// <summary>
        /// This stub steps the smallest unit the pattern names, wherever the caret is; Xceed's
        /// DateTimeUpDown steps the part of the text that the caret is in.
        /// </summary>
        protected override DateTime Step(DateTime value, bool up)
        {
            string pattern = Pattern;
            int sign = up ? 1 : -1;
            try
            {
                if (pattern.IndexOf('s') >= 0)
                    return value.AddSeconds(sign);
                if (pattern.IndexOf('m') >= 0)
                    return value.AddMinutes(sign);
                if (pattern.IndexOf('h') >= 0 || pattern.IndexOf('H') >= 0)
                    return value.AddHours(sign);
                if (pattern.IndexOf('d') >= 0)
                    return value.AddDays(sign);
                if (pattern.IndexOf('M') >= 0)
                    return value.AddMonths(sign);
                return value.AddYears(sign);
            }
            catch (ArgumentOutOfRangeException)
            {
                return up ? DateTime.MaxValue : DateTime.MinValue;
            }
        }
    }
}
