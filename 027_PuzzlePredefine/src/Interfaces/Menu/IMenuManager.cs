using System;
using System.Collections.Generic;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Interfaces.Menu
{
    /// <summary>
    /// 菜单管理类
    /// </summary>
    public interface IMenuManager
    {
        /// <summary>
        /// 获得菜单名称
        /// </summary>
        /// <returns>菜单名称</returns>
        string GetMenuName();

        /// <summary>
        /// 更新菜单项
        /// </summary>
        /// <param name="group">菜单类型</param>
        /// <param name="menuGroupItemIndex">菜单的组的索引</param>
        /// <param name="context">菜单上下文</param>
        /// <returns>该操作是否有效</returns>
        bool UpdateMenuItem(MenuGroup group, int menuGroupItemIndex, MenuContext context);

        /// <summary>
        /// 获得所有已加载的菜单上下文
        /// </summary>
        /// <returns>菜单上下文</returns>
        IEnumerable<MenuContext> GetAllMenuContext();

        /// <summary>
        /// 检查是否包含菜单项
        /// </summary>
        /// <param name="type">检查乘员</param>
        bool Contains(Type type);

        /// <summary>
        /// 根据给定的Key字符串，获得菜单上下文
        /// </summary>
        /// <param name="type">Key</param>
        /// <returns>菜单上下文</returns>
        MenuContext GetMenuContext(Type type);

        /// <summary>
        /// 根据给定的Key字符串，获得菜单上下文
        /// </summary>
        /// <param name="widgetType">Key</param>
        /// <returns>菜单上下文</returns>
        MenuContext GetMenuContext(MenuGroupItems widgetType);

        /// <summary>
        /// 清除菜单管理器所有已加载数据
        /// </summary>
        void Clear();

        /// <summary>
        /// 绘制菜单列表
        /// </summary>
        /// <param name="OnClick">菜单单摊击事件处理</param>
        /// <param name="languageSupport">多语言支持接口</param>
        /// <returns>菜单列表</returns>
        object MakeMenu(System.Windows.RoutedEventHandler OnClick, ILanguageSupport languageSupport);

        /// <summary>
        /// 获得所有已加载的菜单模块名称 
        /// </summary>
        /// <returns>模块名列表</returns>
        ModuleLoadedStatus[] GetLoadedModules();

        /// <summary>
        /// 当更新了MenuGroupItem 触发
        /// </summary>
        Action<MenuContext> OnMenuItemUpdated { get; set; }
    }
}
