using CommonServiceLocator;
using Newtonsoft.Json;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using VolatilityTrend.ViewModels;

namespace VolatilityTrend.Views
{
    /// <summary>
    /// The workspace widget of the volatility trend: hosts MainControl for one option class. The
    /// class comes from the options class picker (the window's mask, on this widget's channel), a
    /// new tab's parameter, the saved layout, or the widget that opens it (OpenWidget with a
    /// class); more than one picked class opens more tabs.
    /// </summary>
    public partial class VolatilityTrendView : Widget, IMasterOpenWidget
    {
        public VolatilityTrendViewModel m_objViewModel = new VolatilityTrendViewModel();

        public VolatilityTrendView()
        {
            InitializeComponent();
            PART_MainControl.parent = this;
        }

        /// <summary>
        /// Shows a class: the title becomes its name and MainControl loads its months.
        /// </summary>
        private void Initial(ClassTypeInfo classTypeInfo)
        {
            m_objViewModel.ClassTypeInfo = classTypeInfo;
            ChangeTitle(classTypeInfo.Name);
            PART_MainControl.StartServices(classTypeInfo);
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            var objArgs = obj as EventPlatformArgs;
            if (objArgs == null || objArgs.Guid != GetChannelId() || objArgs.EventPlatformChannel != EventPlatformChannelEnum.AddNewTab)
            {
                return;
            }
            var arrClass = objArgs.Args as IList<ClassTypeInfo>;
            if (arrClass == null)
            {
                return;
            }
            // The first class fills this window while it shows none; every other one gets a tab.
            for (int i = 0; i < arrClass.Count; i++)
            {
                if (m_objViewModel.ClassTypeInfo == null)
                {
                    Initial(arrClass[i]);
                }
                else if (MdiWindow != null)
                {
                    MdiWindow.AddTab(arrClass[i], arrClass[i].Name, i == 0);
                }
            }
        }

        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            if (openWidgetEventPlatformArgs.ClassTypeInfo != null)
            {
                Initial(openWidgetEventPlatformArgs.ClassTypeInfo);
            }
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is ClassTypeInfo classTypeInfo)
            {
                Initial(classTypeInfo);
            }
        }

        /// <summary>
        /// The class shown, by its exchange code, class code and symbol type; empty while none is.
        /// </summary>
        public override string GetSettingString()
        {
            ClassTypeInfo classTypeInfo = m_objViewModel.ClassTypeInfo;
            if (classTypeInfo == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "Exchange", classTypeInfo.ExchangeInfo.Code },
                { "ClassTypeInfoCode", classTypeInfo.Code },
                { "SymbolType", classTypeInfo.SymbolType.ToString() },
            });
        }

        /// <summary>
        /// Shows the saved class once the symbol information is ready; with none saved, or a class
        /// the service no longer knows, the window asks for one through its mask.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            var dicSetting = string.IsNullOrEmpty(setting) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(setting);
            if (dicSetting == null)
            {
                mdiWindow?.ShowSearchMask();
                return;
            }
            ISymbolInfoService symbolInfoService = ServiceLocator.Current.GetInstance<ISymbolInfoService>();
            System.Action apply = () =>
            {
                ClassTypeInfo classTypeInfo = symbolInfoService.GetClassTypeInfo(dicSetting["Exchange"], dicSetting["ClassTypeInfoCode"], dicSetting["SymbolType"]);
                if (classTypeInfo == null)
                {
                    Dispatcher.Invoke(() => mdiWindow?.ShowSearchMask());
                    return;
                }
                Initial(classTypeInfo);
            };
            if (symbolInfoService.IsSymbolInfoServiceReady)
            {
                apply();
            }
            else
            {
                symbolInfoService.ServiceReady += apply;
            }
        }

        /// <summary>
        /// Closing the window drops MainControl's subscriptions and quote handlers.
        /// </summary>
        public override void Dispose()
        {
            PART_MainControl.Dispose();
            base.Dispose();
        }
    }
}
