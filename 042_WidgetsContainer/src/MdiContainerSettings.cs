using System.Collections.Generic;
using Newtonsoft.Json;
using Predefine.Domains.Infrastructure.ConfigData;
using Puzzle.Predefine.Domains.Menu;
using I4Framework;
using System.Windows;

namespace WidgetsContainer
{
    /// <summary>
    /// 布局 类
    /// </summary>
    public class WorkSpaceSettings : ConfigJsonData
    {
        /// <summary>
        /// 最后一个值
        /// </summary>
        public string Last { get; set; }

        /// <summary>
        /// 所有工作区
        /// </summary>
        public HashSet<string> AllWorkSpace { get; } = new HashSet<string>();
    }

    /// <summary>
    /// 布局 类
    /// </summary>
    class MdiContainerSettings : ConfigJsonData
    {
        #region 业务参数

        /// <summary>
        /// 页面名称
        /// </summary>
        public string FileName { get; set; }

        #region MDI 主窗口参数
        /// <summary>
        /// MDI 容器  窗口状态
        /// </summary>
        public WindowState WindowState { get; set; }

        /// <summary>
        /// MDI 容器  是否固定布局
        /// </summary>
        public bool IsFixLayout { get; set; }

        /// <summary>
        /// MDI 容器  是否自动填满
        /// </summary>
        public bool IsAutoResize { get; set; }

        /// <summary>
        /// MDI 容器  位于屏幕位置X
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// MDI 容器  位于屏幕位置Y
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// MDI 容器  高度
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// MDI 容器  宽度
        /// </summary>
        public double Width { get; set; }
        #endregion

        /// <summary>
        /// 业务窗口启动类型
        /// </summary>
        public string StartRegionType { get; set; }

        /// <summary>
        /// 窗口名称
        /// </summary>
        public string WindowName { get; set; }

        #endregion

        /// <summary>
        /// One entry per child window layout. The property is get-only, so with Json.NET's default
        /// settings loading fills this existing list instead of replacing it.
        /// </summary>
        public List<MdiChildSetting> LayoutSettingCollection { get; } = new List<MdiChildSetting>();

        /// <summary>
        /// A set, so adding a guid that is already present has no effect and each guid is stored
        /// once. It is get-only, so Json.NET fills it the same way as the list above.
        /// </summary>
        public HashSet<string> ChildLayoutSettingCollectionGuid { get; } = new HashSet<string>();
    }

    /// <summary>
    /// 布局 类
    /// </summary>
    class MdiChildSetting
    {
        #region 业务参数
        /// <summary>
        /// 业务窗口位于屏幕位置X
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// 业务窗口位于屏幕位置Y
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// 业务窗口位于Z轴位置
        /// </summary>
        public int Z { get; set; }

        /// <summary>
        /// 业务窗口原始状态位于屏幕位置X
        /// </summary>
        public double OriginalX { get; set; } = double.NaN;

        /// <summary>
        /// 业务窗口原始状态位于屏幕位置Y
        /// </summary>
        public double OriginalY { get; set; } = double.NaN;

        /// <summary>
        /// 业务窗口高度
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// 业务窗口宽度
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 业务窗口原始状态高度
        /// </summary>
        public double OriginalHeight { get; set; } = double.NaN;

        /// <summary>
        /// 业务窗口原始状态宽度
        /// </summary>
        public double OriginalWidth { get; set; } = double.NaN;

        /// <summary>
        /// 业务窗口状态
        /// </summary>
        public WindowState WindowState { get; set; }
        #endregion

        /// <summary>
        /// 菜单参数
        /// </summary>
        public MenuContext MenuContext { get; set; }

        /// <summary>
        /// 菜单参数
        /// </summary>
        public List<MenuContext> MenuContextList { get; set; }

        /// <summary>
        /// 启动参数1
        /// </summary>
        public List<TabItemSetting> SettingStringCollection { get; } = new List<TabItemSetting>();

        /// <summary>
        /// 启动参数2
        /// </summary>
        public string StartUpParam { get; set; } = "";

        /// <summary>
        /// 是否置顶
        /// </summary>
        public bool Topmost { get; set; }

        /// <summary>
        /// 是否分离顶级
        /// </summary>
        public bool IsDetach { get; set; }

        /// <summary>
        /// 是否自动隐藏标题
        /// </summary>
        public bool AutoHideTitle { get; set; }
    }

    /// <summary>
    /// Wraps one tab's setting in an object, so SettingStringCollection serializes as objects that
    /// each hold a SettingString field rather than as bare strings.
    /// </summary>
    class TabItemSetting
    {
        /// <summary>
        /// Has no default and may be null after loading.
        /// </summary>
        public string SettingString { get; set; }
    }
}
