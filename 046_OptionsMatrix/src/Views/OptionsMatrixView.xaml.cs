/*
 * Hosts the options matrix widget: it builds its view model from the order, quote and symbol
 * services and feeds it a class from whichever path opens the widget. Every class path goes
 * through ApplyClass, which ignores null, joins the order box event of the class code, sets the
 * view model's class and retitles the window. Platform messages on this widget's channel add a
 * class or apply the window's account filter, and the layout saves the class code and start month
 * as JSON so a restore can find the class again.
 */
using OptionsMatrix.DataStruct;
using OptionsMatrix.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using I4Framework;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace OptionsMatrix.Views
{
    /// <summary>
    /// The matrix widget, resolved from the container by 042. The class comes from the opener,
    /// a picker's AddNewTab or the saved layout; the account filter comes from its window.
    /// </summary>
    public partial class OptionsMatrixView : Widget, IMasterOpenWidget
    {
        /// <summary>
        /// Static, so every matrix shares these brushes; each theme resource is read once, with a
        /// default brush passed alongside its key.
        /// </summary>
        public static Brush brush_white = Brushes.White;
        public static Brush brush_par = Func.GetResource("OM_FG_Par", Brushes.White) as Brush;
        public static Brush brush_up = Func.GetResource("OM_FG_Up", Brushes.Red) as Brush;
        public static Brush brush_down = Func.GetResource("OM_FG_Down", Brushes.LimeGreen) as Brush;
        public static Brush brush_buy = Func.GetResource("OM_FG_Buy", Brushes.Red) as Brush;
        public static Brush brush_sell = Func.GetResource("OM_FG_Sell", Brushes.LimeGreen) as Brush;

        private readonly ISymbolInfoService symbolInfoService;
        private readonly OptionsMatrixViewModel viewModel;

        public OptionsMatrixView(IOrderServiceFactory orderServiceFactory, IQuoteService quoteService, ISymbolInfoService symbolInfoService)
        {
            InitializeComponent();
            this.symbolInfoService = symbolInfoService;
            // The view model takes the factory's order service; the symbol service is also kept
            // here for restoring layouts.
            viewModel = new OptionsMatrixViewModel(orderServiceFactory.FetchOrderService(), quoteService, symbolInfoService);
            DataContext = viewModel;
        }

        private void ApplyClass(ClassTypeInfo classTypeInfo)
        {
            if (classTypeInfo == null)
                return;
            // Joined before the class is set; repeated calls for one code subscribe only once.
            OptionsMatrixModule.JoinOpenOrderBox(classTypeInfo.Code);
            viewModel.ClassTypeInfo = classTypeInfo;
            ChangeTitle(classTypeInfo.Name);
        }

        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            ApplyClass(openWidgetEventPlatformArgs.ClassTypeInfo);
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // A list parameter applies its first class.
            ApplyClass(parameter as ClassTypeInfo ?? (parameter as IList<ClassTypeInfo>)?[0]);
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            // Messages for other widgets' channels are ignored.
            if (!(obj is EventPlatformArgs e) || e.Guid != channel)
                return;
            if (e.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab && e.Args is IList<ClassTypeInfo> list && list.Count > 0)
            {
                // The pick fills this tab while it shows no class; otherwise it gets a tab ('+').
                if (viewModel.ClassTypeInfo == null)
                    ApplyClass(list[0]);
                else
                    mdiWindow?.AddTab(list[0], list[0].Name);
            }
            else if (e.EventPlatformChannel == EventPlatformChannelEnum.FilterAccount && e.Args is List<string> accounts)
            {
                // Copied, so the view model keeps a list of its own.
                viewModel.list_filter_account = accounts.ToList();
                viewModel.DoFilterAccount();
            }
        }

        public override string GetSettingString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(new LayoutSave { ClassTypeInfoCode = viewModel.ClassTypeInfo?.Code, StartMonth = viewModel.CurrentStartMonth });
        }

        /// <summary>The saved class is looked up among the option classes by its code.</summary>
        public override void SetSettingString(string setting)
        {
            var layoutSave = string.IsNullOrEmpty(setting) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<LayoutSave>(setting);
            // An empty setting, or one without a class code, leaves the widget without a class.
            if (string.IsNullOrEmpty(layoutSave?.ClassTypeInfoCode))
                return;
            // Set before ApplyClass, so the saved start month is in place when the class reaches
            // the view model.
            viewModel.DefaultStartMonth = layoutSave.StartMonth;
            // An unknown code finds no class, and ApplyClass ignores the null.
            ApplyClass(symbolInfoService.GetClassInfos(SymbolType.Options).FirstOrDefault(c => c.Code == layoutSave.ClassTypeInfoCode));
        }

        public override void Dispose()
        {
            base.Dispose();
            viewModel.Dispose();
        }
    }
}
