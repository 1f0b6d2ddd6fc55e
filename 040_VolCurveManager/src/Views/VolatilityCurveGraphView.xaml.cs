using Puzzle.Predefine.Domains;
using System;
using System.Windows;
using System.Windows.Controls;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Views
{
    /// <summary>
    /// The IV-by-strike chart (view model VolatilityCurveGraphViewModel); the view model reads its
    /// point-marker templates from this view's resources and asks it to refit the axes.
    /// </summary>
    public partial class VolatilityCurveGraphView : UserControl
    {
        private readonly VolatilityCurveGraphViewModel m_objViewModel = new VolatilityCurveGraphViewModel();

        public VolatilityCurveGraphView()
        {
            InitializeComponent();
            DataContext = m_objViewModel;
            m_objViewModel.ZoomExtents += () => Dispatcher.BeginInvoke(new Action(sciChart.ZoomExtents));
        }

        public void Initial(ClassTypeInfo objInfo)
        {
            m_objViewModel.Initial(objInfo, this);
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
