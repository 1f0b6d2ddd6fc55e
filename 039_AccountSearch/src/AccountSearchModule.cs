/*
 * Registers AccountSearchView into the region named after the account search menu widget when
 * Prism initializes the module, then resolves a shared log writer and records the assembly's file
 * version. The static log property and WriteLog are used by other classes to write entries tagged
 * [AccountSearch], so OnInitialized must have run before they log.
 */
using System;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Interfaces.Infrastructure;
using AccountSearch.Views;
using System.Diagnostics;
using System.Reflection;

namespace AccountSearch
{
    public class AccountSearchModule : IModule
    {
        public static ICommonLogs m_objCommonLogs { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<Prism.Regions.IRegionManager>();
            regionManager.RegisterViewWithRegion(MenuGroupItems.ItemWidget_AccountSearch.ToString(), typeof(AccountSearchView));

            // Resolved only on the first initialization, since the property is static and later
            // initializations reuse it.
            if (m_objCommonLogs == null)
            {
                m_objCommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            // 寫Log:版本號
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            var version = fileVersion.FileVersion;
            WriteLog(string.Format("Version:{0}", version), false);
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        /// <summary>
        /// Exceptions go to the Fatal level and everything else to Info; both prefix the message
        /// with the module tag.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                m_objCommonLogs.Fatal(string.Format("[AccountSearch]{0}", strMsg));
            }
            else
            {
                m_objCommonLogs.Info(string.Format("[AccountSearch]{0}", strMsg));
            }
        }
    }
}
