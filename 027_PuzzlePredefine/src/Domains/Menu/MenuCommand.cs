/*
 * Plain data object describing one menu command request: the group and command, an index into a
 * group's items, the point where it was invoked, and an untyped parameter.
 */
using Puzzle.Predefine.Enum.Menu;
using System.Windows;

namespace Puzzle.Predefine.Domains.Menu
{
    public class MenuCommand
    {
        /// <summary>
        /// PopupMenuGroupWidget會使用此屬性，用來選定特定群組方法的一群指令
        /// </summary>
        public int MenuGroupItemIndex { get; set; }

        public MenuGroup Group { get; set; }
        public MenuCommandType Command { get; set; }
        /// <summary>
        /// 座標呼叫
        /// </summary>
        public Point CommandLocation { get; set; }
        public object Parameter { get; set; }
        public MenuCommand()
        { 
        }
    }
}
