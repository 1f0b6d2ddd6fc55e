/*
 * Holds the caption and selection state of one month button, with a background brush that follows
 * the selection. IsSelected also announces a BGColor change, because BGColor is computed on each
 * read and has no field a binding could watch.
 */
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Windows.Media;
using System.Windows.Threading;

namespace SymbolSearch.ViewModels
{
    public class MonthItemViewModel : BindableBase
    {
        private string _Header;
        public string Header
        {
            get => this._Header;
            set => this.SetProperty(ref this._Header, value);
        }

        private bool _IsSelected = false;
        public bool IsSelected
        {
            get => this._IsSelected;
            set
            {
                this.SetProperty(ref this._IsSelected, value);
                this.RaisePropertyChanged("BGColor");

            }
        }
        public SolidColorBrush BGColor
        {
            get
            {
                // Unselected gives a transparent background. Selected gives the "SellBG" resource,
                // or null when that resource is not a SolidColorBrush.
                if (IsSelected == false)
                    return Brushes.Transparent;
                else
                    return I4Framework.Func.GetResource("SellBG", null) as SolidColorBrush;
            }
            // Assignments are ignored, since the value depends only on IsSelected.
            set { }
        }
    }
}
