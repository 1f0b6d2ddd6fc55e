using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Interfaces.Services
{
    /// <summary>
    /// Global settings; property changes are raised through INotifyPropertyChanged so bound views
    /// update.
    /// </summary>
    public interface IGobalSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// 获取合约开放时间缓存表数据
        /// </summary>
        /// <returns>返回缓存</returns>
        Dictionary<string, List<string>> GetHistoryOpenCloseTimeData();

        /// <summary>
        ///  获取是否保留外汇的小数位数
        /// </summary>
        MarginIsIntegerTypeEnum MarginIsIntegerType { get; }

        /// <summary>
        /// 获取下单窗口类型，主要用于comm服务区分使用
        /// </summary>
        MenuGroupItems OrderBoxType { get;}

        /// <summary>
        /// 系统名称
        /// </summary>
        string SystemName { get; }

        /// <summary>
        /// 退订的消去时间，毫秒单位
        /// </summary>
        int TimeToUnSub { get; }

        /// <summary>
        /// 是否是UAT
        /// </summary>
        bool IsUAT { get; }

        /// <summary>
        /// 均价保留小数位数
        /// </summary>
        int AvgPriceShowDigitLength { get; }

        /// <summary>
        /// Returns defaultString when the key has no resource.
        /// </summary>
        string GetResource(string key, string defaultString);

        /// <summary>
        /// To cache chart data,here the parameter need only one time refresh,eg 3S, 5S, 10S,30S .
        /// </summary>
        List<int> TechnologyChartAutoRefreshSeconds { get; }

        /// <summary>
        /// Technology chart curve smooth.
        /// </summary>
        int TechnologyChartSmoothPointCount { get; }

        /// <summary>
        /// 清除MarginIsIntegerType的缓存
        /// </summary>
        void ClearMarginIsIntegerType();

        /// <summary>
        /// 清除价格缓存
        /// </summary>
        void ClearAvgPriceShowDigitLength();

        /// <summary>
        /// Selects how the margin level is calculated; the allowed values are set by the
        /// implementation.
        /// </summary>
        string MarginLevelCal { get;}
    }

}
