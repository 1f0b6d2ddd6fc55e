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

            /// <summary>
            /// The view type the widget is resolved from; an MDI child keeps one per tab.
            /// </summary>
            public Type RegionType { get; set; }

            /// <summary>
            /// Widgets of one group share an MDI child's highlight in the opened-widget list.
            /// </summary>
            public string RegionTypeGroup { get; set; }
        }
    }
}
