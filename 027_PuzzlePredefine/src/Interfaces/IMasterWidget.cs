using System;
using Puzzle.Predefine.Interfaces.Infrastructure;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// 窗口部件接口
    /// </summary>
    public interface IMasterWidget : IDisposable, IChannelObject, IWidget
    {
        /// <summary>
        /// 获取组件序列化的字符串
        /// </summary>
        /// <returns>序列化的Seting信息</returns>
        string GetSettingString();

        /// <summary>
        /// 反序列化Setting中的字符串到组件上
        /// </summary>
        /// <param name="setting">序列化的Seting信息</param>
        void SetSettingString(string setting);
    }
}
