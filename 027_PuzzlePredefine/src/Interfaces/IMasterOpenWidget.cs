/*
 * A single-method contract that hands a widget its OpenWidgetEventPlatformArgs value.
 */
using Puzzle.Predefine.Domains;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// 支持Session恢复的组件需实现该接口,用于接收平台参数
    /// </summary>
    public interface IMasterOpenWidget
    {
        void               SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs);
    }
}
