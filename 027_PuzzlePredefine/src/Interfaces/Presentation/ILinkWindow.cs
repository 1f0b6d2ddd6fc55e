using System;
using Puzzle.Predefine.Enum;

namespace Puzzle.Predefine.Interfaces.Presentation
{
    /// <summary>
    /// 联动窗口 未用
    /// </summary>
    public interface ILinkWIndow
    {
        /// <summary>
        /// 当控制的联动通道切换时
        /// </summary>
        event Action OnLinkChannelChanged;

        /// <summary>
        /// 当控制要停止工作时
        /// </summary>
        event Action OnStopWork;

        /// <summary>
        /// 当控制要开始工作时
        /// </summary>
        event Action OnStartWork;

        /// <summary>
        /// 得到控件的通道
        /// </summary>
        Guid CombineGUID { get; }

        /// <summary>
        /// 联动通道的枚举
        /// </summary>
        LinkChannelEnum LinkChannel { get; set; }

        /// <summary>
        /// 窗口或控件要开始工作
        /// </summary>
        void StartWork();

        /// <summary>
        /// 窗口或控件要停止工作
        /// </summary>
        void StopWork();
    }
}
