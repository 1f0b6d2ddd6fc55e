/*
 * Placeholder implementing ITempWidget. It holds a widget's real content element, menu context,
 * setting string and new-tab arguments, and forwards them to the content on request.
 * SetSettingString only stores the string; SetSettingStringToContent pushes it to content that is
 * an IMasterWidget. SetNewTabParameterToContent prefers handing WidgetArgs and MdiWindow to an
 * IAddNewTabWidget and otherwise falls back to the setting string.
 */
using Puzzle.Predefine.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WidgetsContainer
{
    /// <summary>
    /// TempWidget.xaml 的交互逻辑
    /// </summary>
    public partial class TempWidget : UserControl, ITempWidget
    {
        /// <summary>
        /// Passed on as IMdiWindow via an as cast, so any other type arrives as null.
        /// </summary>
        public Object MdiWindow = null;
        /// <summary>
        /// Logger taken from the module's static at construction.
        /// </summary>
        private readonly Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs = WidgetsContainerModule.CommonLogs;
        public TempWidget(FrameworkElement real_content, Puzzle.Predefine.Domains.Menu.MenuContext real_menuContext)
        {
            this.InitializeComponent();
            this.RealContent = real_content;
            this.RealMenuContext = real_menuContext;
        }
        string _TabTitle;
        string _settingString;
        object _WidgetArgs;
        FrameworkElement _RealContent;
        Puzzle.Predefine.Domains.Menu.MenuContext _RealMenuContext;
        public string TabTitle { get => _TabTitle; set => _TabTitle = value; }
        public string SettingString { get => _settingString; set => _settingString = value; }
        public object WidgetArgs { get => _WidgetArgs; set => _WidgetArgs = value; }
        public FrameworkElement RealContent { get => _RealContent; set => _RealContent = value; }
        public Puzzle.Predefine.Domains.Menu.MenuContext RealMenuContext { get => _RealMenuContext; set => _RealMenuContext = value; }

        void ITempWidget.SetSettingStringToContent()
        {
            if (SettingString == null)
                return;
            // Content that does not implement IMasterWidget is skipped without error.
            if (RealContent as IMasterWidget is IMasterWidget _widget)
            {
                _widget.SetSettingString(SettingString);
            }
        }

        void ITempWidget.SetSettingString(string setting)
        {
            SettingString = setting;
        }

        string ITempWidget.GetSettingString()
        {
            // Callers never get null; an unset value reads as an empty string.
            if (SettingString == null)
                return "";
            else
                return SettingString;
        }

        void ITempWidget.SetNewTabParameterToContent()
        {
            try
            {
                // The new-tab path needs both arguments and content; otherwise control falls
                // through to the setting string.
                if (WidgetArgs != null && RealContent != null)
                {
                    if (RealContent as IAddNewTabWidget is IAddNewTabWidget _widget)
                    {
                        _widget?.SetNewTabParameter(MdiWindow as Puzzle.Predefine.Interfaces.IMdiWindow, WidgetArgs);
                        // Once new-tab arguments are delivered, the setting string is not applied.
                        return;
                    }
                }

                if (SettingString == null)
                    return;
                if (RealContent as IMasterWidget is IMasterWidget _widget2)
                {
                    _widget2.SetSettingString(SettingString);
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by the content are logged and not rethrown.
                CommonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
