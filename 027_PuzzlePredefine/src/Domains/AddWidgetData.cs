/*
 * Carries a widget view with its menu entry and id to whoever adds it; selecting the widget after
 * adding defaults to on.
 */
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Windows;

namespace Puzzle.Predefine.Domains
{
    public class AddWidgetData
    {
        public FrameworkElement Widget { get; set; }
        public MenuContext MenuContext { get; set; }
        public Guid Guid { get; set; }
        public bool NeedSelectAfterAdd { get; set; } = true;
    }
}
