/*
 * Describes how symbols are classified. An ExchangeInfo keeps a set of ClassTypeInfo entries, and
 * each ClassTypeInfo holds an ExchangeInfo reference, strike and month lists and a set of
 * SymbolInfoBase. Both types share ClassificationsGroupInfo's code and name fields, which default
 * to empty strings, and each display method returns Name. The collections are created with the
 * object and have no setters, so callers fill them in place.
 */
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Quote;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// 类型信息
    /// </summary>
    public class ClassTypeInfo : ClassificationsGroupInfo
    {
        /// <summary>
        /// 交易所信息
        /// </summary>
        public ExchangeInfo ExchangeInfo { get; set; }

        /// <summary>
        /// 标的类型
        /// </summary>
        public SymbolType SymbolType { get; set; }

        public bool IsVirtual { get; set; }
        public bool IsIndex { get; set; }

        public string GetDisplayClassType()
        {
            return Name;
        }

        public List<string> StrikeList { get; } = new List<string>();

        public List<string> MonthList { get; } = new List<string>();

        public HashSet<SymbolInfoBase> SymbolInfoHashSet { get; } = new HashSet<SymbolInfoBase>();

        public string HOT { get; set; } = string.Empty;
        public string HOT2 { get; set; } = string.Empty;

        public string VirtualString { get; set; } = string.Empty;
    }

    /// <summary>
    /// 交易所信息
    /// </summary>
    public class ExchangeInfo : ClassificationsGroupInfo
    {
        /// <summary>
        /// 标的类型
        /// </summary>
        public SymbolType SymbolType { get; set; }

        public string GetDisplayExchange()
        {
            return Name;
        }

        public HashSet<ClassTypeInfo> ClassTypeInfoHashSet { get; } = new HashSet<ClassTypeInfo>();
    }

    public class ClassificationsGroupInfo
    {
        public string ClissifyName { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;
    }
}
