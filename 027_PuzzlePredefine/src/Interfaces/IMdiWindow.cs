/*
 * Contract for a tabbed MDI window. It closes the window, the current tab, a given tab or a mask;
 * adds tabs and children from an object parameter; sends EventPlatformArgs to the content or the
 * title; shows dialogs and search masks; and sets menu items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Infrastructure;

namespace Puzzle.Predefine.Interfaces
{
    public interface IMdiWindow
    {
        void   CloseMdiWindow();
        void   CloseCurrentTab();
        void   CloseTab(object obj);
        /// <summary>
        /// isCancel defaults to false, so a call with no arguments passes false.
        /// </summary>
        void   CloseMask(bool isCancel = false);
        void   SizeToContent();

        /// <summary>
        /// tabTitle is optional and isSelect defaults to true, so a call with only the parameter
        /// passes true.
        /// </summary>
        void   AddTab(object parameter, string tabTitle = "", bool isSelect = true);
        void   AddMdiChild(object parameter, string tabTitle = "");
        object GetCurrentTabContent();

        void SendMessage(EventPlatformArgs          eventPlatformArgs);
        void SendMessageToTitleContent(EventPlatformArgs eventPlatformArgs);
        Guid GetCurrentContentChannel();

        void ShowDialog(IDialogView view);

        void SetSettingItem(List<MenuItem> listMenuItem);
        void ShowSearchMask();
        void HideSearchMask();
        string GetTitle();
    }
}
