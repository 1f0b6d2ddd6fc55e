using System.ComponentModel;

namespace Order
{
    /// <summary>
    /// Data context of the position grids (UserControl4, UserControl4_1): the header check box
    /// that puts every analysable position into the analysis.
    /// </summary>
    public class SOData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private bool _IsAnalysisAll;
        private bool _EnableAnalysisAll;

        /// <summary>Checked when every position that may be analysed is in the analysis.</summary>
        public bool IsAnalysisAll { get { return _IsAnalysisAll; } set { if (_IsAnalysisAll == value) return; _IsAnalysisAll = value; Notify("IsAnalysisAll"); } }

        /// <summary>Whether the analysis check boxes can be used ("OrderManager_EnableAnalysisAll").</summary>
        public bool EnableAnalysisAll { get { return _EnableAnalysisAll; } set { if (_EnableAnalysisAll == value) return; _EnableAnalysisAll = value; Notify("EnableAnalysisAll"); } }
    }

    /// <summary>
    /// Data context of the margin and position grids, for their column header tool tips; the
    /// grids bind none yet.
    /// </summary>
    public class ColumnHeaderToolTipData
    {
    }

    /// <summary>
    /// Data context of the margin list's currency combo box: the currency the amounts are shown
    /// in (-1 none chosen).
    /// </summary>
    public class MarginDataContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int _SelectCurrencyIndex = -1;

        public int SelectCurrencyIndex
        {
            get { return _SelectCurrencyIndex; }
            set
            {
                if (_SelectCurrencyIndex == value) return;
                _SelectCurrencyIndex = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SelectCurrencyIndex"));
                }
            }
        }
    }
}
