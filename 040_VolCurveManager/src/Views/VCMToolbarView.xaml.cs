using Puzzle.Predefine.Domains;
using System.Windows;
using System.Windows.Controls;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Views
{
    /// <summary>
    /// The manager's toolbar: month choice, split-adjusted strikes, collapse and expand; it
    /// publishes them on the class's "VolCurveManager.Toolbar...-{code}" channels.
    /// </summary>
    public partial class VCMToolbarView : UserControl
    {
        private readonly VCMToolbarViewModel m_objViewModel = new VCMToolbarViewModel();

        public VCMToolbarView()
        {
            InitializeComponent();
            DataContext = m_objViewModel;
        }

        public void Initial(ClassTypeInfo objInfo)
        {
            m_objViewModel.InitialMonth(objInfo);
        }

        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        public void SetSetting(DataObject objSetting)
        {
            m_objViewModel.SetSetting(objSetting);
        }
    }
}
