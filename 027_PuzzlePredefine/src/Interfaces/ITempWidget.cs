/*
 * Contract for a temporary widget. It holds its real content, menu context, widget arguments, tab
 * title and setting string. Two parameterless methods move the setting string or the new-tab
 * parameter into that content.
 */
using System.Windows;
using Puzzle.Predefine.Domains.Menu;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// 临时窗口部件接口
    /// </summary>
    public interface ITempWidget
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

        /// <summary>
        /// Unlike SetSettingString, this takes no argument.
        /// </summary>
        void SetSettingStringToContent();

        FrameworkElement RealContent { get; set; }

        MenuContext RealMenuContext { get; set; }

        void SetNewTabParameterToContent();

        object WidgetArgs { get; set; }

        string TabTitle { get; set; }
        string SettingString { get; set; }

    }
}
