using System.Collections.ObjectModel;
using System.Windows;
using PositionModule.DataStruct;

namespace PositionModule
{
    /// <summary>
    /// Edits a list of texts in place (the close-percent choices): rows can be changed, added and
    /// deleted.
    /// </summary>
    public partial class SimpleDialog : Window
    {
        public SimpleDialog()
        {
            InitializeComponent();
        }

        public ObservableCollection<StringItems> ListItems
        {
            get { return listGrid.ItemsSource as ObservableCollection<StringItems>; }
            set { listGrid.ItemsSource = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            listGrid.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
            DialogResult = true;
        }
    }
}
