namespace Puzzle.Predefine.Interfaces.Menu
{
    /// <summary>
    /// IMenuManager工厂，用于构建IMenuManager
    /// </summary>
    public interface IMenuManagerFactory
    {
        /// <summary>
        /// 构建优先级最高的菜单管理器
        /// </summary>
        IMenuManager FetchMenuManager();

        /// <summary>
        /// 构建并加载特定官马的菜单管理器
        /// </summary>
        /// <param name="menuName">菜单名称</param>
        IMenuManager FetchMenuManager(string menuName);

        /// <summary>
        /// 获得UI映射的主菜单模块名
        /// </summary>
        string GetMainMenuName();
    }
}
