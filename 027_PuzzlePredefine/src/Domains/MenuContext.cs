using System;
namespace Puzzle.Predefine.Domains
{
    namespace Menu
    {
        /// <summary>
        /// 菜单上下文
        /// </summary>
        public class MenuContext
        {
            /// <summary>
            /// 标识
            /// </summary>
            public int Index { get; set; }
        }
    }
}
