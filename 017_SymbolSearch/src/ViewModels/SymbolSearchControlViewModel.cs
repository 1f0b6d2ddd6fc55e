using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolSearch.Views;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SymbolSearch.ViewModels
{
    /// <summary>
    /// The search box's state: the typed text is looked up a page at a time through the symbol
    /// service, one row of the page is highlighted, and the last picked symbol is kept.
    /// </summary>
    public class SymbolSearchControlViewModel : BindableBase
    {
        /// <summary>
        /// Rows asked of the symbol service per page.
        /// </summary>
        public const int PageSize = 10;

        /// <summary>
        /// The control that shows this model (set by the control).
        /// </summary>
        public IMdiChildAppendContent view;
        public readonly ISymbolInfoService symbolInfoService;

        /// <summary>
        /// The rows of the current page.
        /// </summary>
        public ObservableCollection<SymbolInfoBase> SymbolList { get; } = new ObservableCollection<SymbolInfoBase>();

        /// <summary>
        /// The page numbers, 1 to the page count, for the page strip above the rows.
        /// </summary>
        public ObservableCollection<int> PageList { get; } = new ObservableCollection<int>();

        public DelegateCommand PreviousSymbolCommand { get; }
        public DelegateCommand NextSymbolCommand { get; }
        public DelegateCommand PreviousPageCommand { get; }
        public DelegateCommand NextPageCommand { get; }

        public SymbolSearchControlViewModel(ISymbolInfoService symbolInfoService)
        {
            this.symbolInfoService = symbolInfoService;
            PreviousSymbolCommand = new DelegateCommand(() => MoveSelection(-1));
            NextSymbolCommand = new DelegateCommand(() => MoveSelection(1));
            PreviousPageCommand = new DelegateCommand(() => Search(pageIndex - 1));
            NextPageCommand = new DelegateCommand(() => Search(pageIndex + 1));
        }

        private string searchText = string.Empty;
        /// <summary>
        /// Each change looks the text up again from the first page; empty text closes the list.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (SetProperty(ref searchText, value ?? string.Empty))
                {
                    PageList.Clear();
                    Search(0);
                }
            }
        }

        private int pageIndex;
        /// <summary>
        /// The page shown, from 0; setting another listed page looks that page up.
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                if (value != pageIndex)
                {
                    Search(value);
                }
            }
        }

        private SymbolInfoBase selectedItem;
        /// <summary>
        /// The highlighted row, which Enter picks.
        /// </summary>
        public SymbolInfoBase SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }

        private bool isOpen;
        public bool IsOpen
        {
            get { return isOpen; }
            set { SetProperty(ref isOpen, value); }
        }

        private SymbolInfoBase selectedSymbolInfo;
        /// <summary>
        /// The picked symbol: picking closes the list and shows the symbol in the box.
        /// </summary>
        public SymbolInfoBase SelectedSymbolInfo
        {
            get { return selectedSymbolInfo; }
            set
            {
                SetProperty(ref selectedSymbolInfo, value);
                IsOpen = false;
                ShowPreviousSymbol();
            }
        }

        private bool isLock;
        /// <summary>
        /// Locked, the host widget does not follow symbol changes of linked widgets.
        /// </summary>
        public bool IsLock
        {
            get { return isLock; }
            set
            {
                SetProperty(ref isLock, value);
                RaisePropertyChanged(nameof(PinBrush));
            }
        }

        public SolidColorBrush PinBrush
        {
            get { return IsLock ? SymbolSearchControl.pin_color1 : SymbolSearchControl.pin_color0; }
        }

        private bool lockBtnVisibility;
        /// <summary>
        /// The pin shows once the host widget has told its sync state.
        /// </summary>
        public bool LockBtnVisibility
        {
            get { return lockBtnVisibility; }
            set { SetProperty(ref lockBtnVisibility, value); }
        }

        /// <summary>
        /// Puts the picked symbol's name back in the box without looking it up.
        /// </summary>
        public void ShowPreviousSymbol()
        {
            searchText = selectedSymbolInfo == null ? string.Empty : selectedSymbolInfo.Name;
            RaisePropertyChanged(nameof(SearchText));
        }

        /// <summary>
        /// Looks up one page of the text; a page other than the first must be one of the listed
        /// pages. The first row of the page is highlighted and the list is open while it has rows.
        /// </summary>
        private void Search(int page)
        {
            if (page < 0 || (page > 0 && page >= PageList.Count))
            {
                return;
            }

            SymbolList.Clear();
            if (string.IsNullOrEmpty(searchText))
            {
                PageList.Clear();
            }
            else
            {
                SymbolLookupStruct result = symbolInfoService.SymbolLookup(page, PageSize, searchText);
                foreach (SymbolInfoBase symbolInfo in result.SymbolList)
                {
                    SymbolList.Add(symbolInfo);
                }

                int pageCount = (result.TotalCount + PageSize - 1) / PageSize;
                if (PageList.Count != pageCount)
                {
                    PageList.Clear();
                    for (int i = 1; i <= pageCount; i++)
                    {
                        PageList.Add(i);
                    }
                }
            }

            pageIndex = SymbolList.Count > 0 ? page : 0;
            RaisePropertyChanged(nameof(PageIndex));
            SelectedItem = SymbolList.Count > 0 ? SymbolList[0] : null;
            IsOpen = SymbolList.Count > 0;
        }

        /// <summary>
        /// Moves the highlight within the page, stopping at its first and last rows.
        /// </summary>
        private void MoveSelection(int step)
        {
            int index = SymbolList.IndexOf(selectedItem) + step;
            if (index >= 0 && index < SymbolList.Count)
            {
                SelectedItem = SymbolList[index];
            }
        }
    }
}
