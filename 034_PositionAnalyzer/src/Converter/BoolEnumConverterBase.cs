/*
 * Links an enum property to WPF boolean bindings in both directions. Convert gives true when the
 * bound value's name equals the converter parameter. ConvertBack turns the parameter back into the
 * enum member of that name. The constructor builds a static name-to-member table once for each
 * runtime converter type, and ConvertBack reads only that table.
 */
using Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

namespace PositionAnalyzer.Converter
{
    /// <summary>
    /// enum到bool的双向转化器
    /// </summary>
    class BoolEnumConverterBase<T> : IValueConverter
    {
        /// <summary>
        /// Shared by every instance of this closed generic type and guards the dictionary below.
        /// </summary>
        private static readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Outer key is the runtime converter type; inner map goes from each enum member's
        /// ToString() name to the member.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, T>> dictionary = new Dictionary<Type, Dictionary<string, T>>();

        public BoolEnumConverterBase()
        {
            // Checks under the upgradeable read lock and takes the write lock only when no table
            // exists, so later instances of the same type return early.
            readerWriterLockSlim.UpgradeableReadThreadSafe(() =>
            {
                if (dictionary.ContainsKey(GetType()))
                {
                    // Former exists, no need for parsing again.
                    return;
                }

                readerWriterLockSlim.WriteThreadSafe(() =>
                {
                    // Keyed by GetType(), so each derived converter gets its own entry even when
                    // it shares T with another.
                    dictionary.Add(GetType(), new Dictionary<string, T>());
                    foreach (T value in Enum.GetValues(typeof(T)))
                    {
                        dictionary[GetType()].Add(value.ToString(), value);
                    }
                });
            });
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is T && parameter != null)
            {
                var thevalue = (T)value;
                // Compares names as strings with ordinal, case-sensitive ==, so parameter "X"
                // matches only a member whose ToString() is exactly "X".
                return thevalue.ToString() == parameter.ToString();
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking a radio button leaves the source alone, so a button unchecked by its group
            // does not overwrite the member just chosen. An unknown name returns default(T).
            if (value is bool && parameter != null)
            {
                if (!(bool)value)
                {
                    return Binding.DoNothing;
                }
                var valuestr = parameter.ToString();
                if (dictionary.ContainsKey(GetType()) && dictionary[GetType()].ContainsKey(valuestr))
                {
                    // Returns the boxed enum member that the constructor stored for that name.
                    return dictionary[GetType()][valuestr];
                }
            }

            return default(T);
        }
    }
}
