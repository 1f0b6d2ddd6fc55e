namespace StockQuote
{
    using System.ComponentModel;

    /// <summary>
    /// One column in the column chooser: its header and whether it is shown. Changes notify, so the
    /// check boxes follow Visible.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string name;
        private bool visible;

        public ColumnData(string name, bool visible)
        {
            this.name = name;
            this.visible = visible;
        }

        public string Name
        {
            get => name;
            set
            {
                if (name == value) return;
                name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Visible)));
            }
        }
    }
}
