using System;
using Puzzle.Predefine.Enum;

namespace Puzzle.Predefine.Interfaces.Presentation
{
    /// <summary>
    /// 使用的接口注集合体内的IComponentControl
    /// </summary>
    public interface IComponentControl
    {
        /// <summary>
        /// 得到控件的通道
        /// </summary>
        Guid CombineGUID { get;}

        /// <summary>
        /// 联动通道的枚举
        /// </summary>
        LinkChannelEnum LinkChannel { get; }
    }
}
