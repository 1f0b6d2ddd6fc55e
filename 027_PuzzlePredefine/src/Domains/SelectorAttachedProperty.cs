/*
 * Fills a Selector from an enum type given through the EnumTypeItemsSource attached property. Each
 * member that is not marked with IgnoreAttribute becomes a pair of display text and value, and the
 * text is localized through ILanguageSupport when the service locator can supply one.
 * DisplayMemberPath and SelectedValuePath point at the two parts of the pair, so the list shows
 * the text while SelectedValue binds to the enum value itself.
 */
using CommonServiceLocator;
using Puzzle.Predefine.Interfaces.Culture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Ignore
    /// </summary>
    public class IgnoreAttribute : Attribute
    {
    }

    public static class SelectorAttachedProperty
    {
        /// <summary>
        /// Maps each enum type to a table of member name and whether that member carries
        /// IgnoreAttribute. IsIgnore fills it lazily and nothing clears it, so each member's
        /// attributes are read once per process.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, bool>> ignoreMap = new Dictionary<Type, Dictionary<string, bool>>();

        public static readonly DependencyProperty EnumTypeItemsSourceProperty = DependencyProperty.RegisterAttached("EnumTypeItemsSource",
                                                                                                                    typeof(Type),
                                                                                                                    typeof(SelectorAttachedProperty),
                                                                                                                    new FrameworkPropertyMetadata(null, OnEnumTypeItemsSourceValueChanged));
        /// <summary>
        /// Resolved once, when the class is first initialized; if no locator provider is set by
        /// then, it stays null for the life of the process and items show their raw member names.
        /// </summary>
        private static readonly ILanguageSupport languageSupport;
        static SelectorAttachedProperty()
        {
            if (ServiceLocator.IsLocationProviderSet)
            {
                languageSupport = ServiceLocator.Current.GetInstance<ILanguageSupport>();
            }
        }
        /// <summary>
        /// A null value clears ItemsSource, and a Type that is not an enum leaves the selector as
        /// it was. For example, for members Buy and Sell of an enum Trade.Side, the lookup keys are
        /// "Trade.Side.Buy" and "Trade.Side.Sell", and the list holds the localized text paired
        /// with Side.Buy, then with Side.Sell.
        /// </summary>
        private static void OnEnumTypeItemsSourceValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Selector selector)
            {
                if (null == e.NewValue)
                {
                    selector.ItemsSource = null;
                    return;
                }

                if (e.NewValue is Type type && type.IsEnum)
                {
                    // Enum.GetValues returns the values sorted by their underlying number, not in
                    // declaration order, and the list keeps that order.
                    var enums = System.Enum.GetValues(type);
                    var list = new List<Tuple<string, object>>();
                    foreach (object item in enums)
                    {
                        string itemString = item.ToString();
                        if(!IsIgnore(type,itemString))
                        {
                            if(null != languageSupport)
                            {
                                itemString = languageSupport.GetString(type.FullName + "." + itemString);
                            }
                            list.Add(Tuple.Create(itemString, item));
                        }
                    }

                    selector.DisplayMemberPath = "Item1";
                    selector.SelectedValuePath = "Item2";
                    selector.ItemsSource = list;
                }
            }
        }

        /// <summary>
        /// Finds the member by name through GetField and caches the answer per type and name; the
        /// lock keeps the shared cache consistent if several threads build lists at the same time.
        /// </summary>
        private static bool IsIgnore(Type type, string field)
        {
            lock (ignoreMap)
            {
                if (!ignoreMap.ContainsKey(type))
                {
                    ignoreMap.Add(type, new Dictionary<string, bool>());
                }

                if (!ignoreMap[type].ContainsKey(field))
                {
                    IgnoreAttribute ignoreAttribute = type.GetField(field).GetCustomAttributes(typeof(IgnoreAttribute), true).Cast<IgnoreAttribute>().FirstOrDefault();
                    ignoreMap[type].Add(field, null == ignoreAttribute ? false : true);
                }

                return ignoreMap[type][field];
            }
        }
        public static void SetEnumTypeItemsSource(UIElement element, Type type)
        {
            element.SetValue(EnumTypeItemsSourceProperty, type);
        }

        public static Type GetEnumTypeItemsSource(UIElement element)
        {
            return element.GetValue(EnumTypeItemsSourceProperty) as Type;
        }
    }
}
