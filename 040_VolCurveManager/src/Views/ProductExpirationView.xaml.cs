using Puzzle.Predefine.Domains;
using System.Windows;
using System.Windows.Controls;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Views
{
    /// <summary>
    /// The table of expiries: a header per month with its Settlement and User rows (view model
    /// ProductExpirationViewModel, which talks over the class's channels).
    /// </summary>
    public partial class ProductExpirationView : UserControl
    {
        private readonly ProductExpirationViewModel m_objViewModel = new ProductExpirationViewModel();

        public ProductExpirationView()
        {
            InitializeComponent();
            DataContext = m_objViewModel;
        }

        public void Initial(ClassTypeInfo objInfo)
        {
            m_objViewModel.Initial(objInfo);
        }

        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        public void SetSetting(DataObject objSetting)
        {
            m_objViewModel.SetSetting(objSetting);
        }

        public void Dispose()
        {
            m_objViewModel.Dispose();
        }
    }
}
