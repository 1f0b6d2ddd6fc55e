/*
 * Menu command kinds: update the menu, or a popup item.
 */
using System;

namespace Puzzle.Predefine.Enum.Menu
{
    public enum MenuCommandType
    {
        UpdateMenu = 0,

        PopupItem = 1
    }
}
