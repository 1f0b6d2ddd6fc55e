/*
 * Describes one request to build a widget from its menu entry, with an id, arguments and a tab
 * title; selecting it defaults to on.
 */
using Puzzle.Predefine.Domains.Menu;
using System;

namespace Puzzle.Predefine.Domains
{
    public class ResolveWidgetData
    {
        public MenuContext MenuContext { get; set; }
        public Guid Guid { get; set; }
        public object WidgetArgs { get; set; }
        public string TabTitle { get; set; }
        public bool IsSelect { get; set; } = true;

        public int AddType { get; set; }
    }
}
