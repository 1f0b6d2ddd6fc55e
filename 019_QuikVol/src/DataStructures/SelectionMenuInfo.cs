using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace QuikVol.DataStructures
{
    /// <summary>
    /// The drop-down menu of a series button: months (titles), each with its strikes (contents),
    /// what is chosen, and whether the menu is open.
    /// </summary>
    public class SelectionMenuInfo : BindableBase
    {
        private ObservableCollection<MenuTitle> _MenuTitles;
        private ObservableCollection<MenuContent> _MenuContents;
        private bool _IsMenuOpen;

        /// <summary>
        /// Strikes shown for each month, by month.
        /// </summary>
        public Dictionary<string, List<string>> SelectionMenuDic { get; set; }
        public string SelectedTitle { get; set; }
        public string SelectedContent { get; set; }

        public ObservableCollection<MenuTitle> MenuTitles
        {
            get { return _MenuTitles; }
            set { SetProperty(ref _MenuTitles, value); }
        }

        /// <summary>
        /// The strikes of the chosen month; null while no month is chosen.
        /// </summary>
        public ObservableCollection<MenuContent> MenuContents
        {
            get { return _MenuContents; }
            set { SetProperty(ref _MenuContents, value); }
        }

        public bool IsMenuOpen
        {
            get { return _IsMenuOpen; }
            set { SetProperty(ref _IsMenuOpen, value); }
        }
    }

    /// <summary>
    /// A month of the menu and its strikes.
    /// </summary>
    public class MenuTitle : BindableBase
    {
        private bool _IsSelected;

        public string Title { get; set; }
        public ObservableCollection<MenuContent> MenuContents { get; set; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }
    }

    /// <summary>
    /// A strike of the menu ("ATM" for the at-the-money one).
    /// </summary>
    public class MenuContent : BindableBase
    {
        private bool _IsSelected;

        public string Content { get; set; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }
    }
}
