/*
 * Holds the caption and selection state of one call/put toggle and derives its background brush
 * from that state. The setter of IsSelected also raises a change for BGColor. BGColor has no
 * backing field, so without that notification bindings would keep showing the old brush.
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
    public class CallPutItemViewModel : BindableBase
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
                // Unselected items are transparent. Selected ones use the "BuyBG" resource, which
                // comes back null if that resource is not a SolidColorBrush.
                if (IsSelected == false)
                    return Brushes.Transparent;
                else
                    return I4Framework.Func.GetResource("BuyBG", null) as SolidColorBrush;
            }
            // Writes are discarded, because the brush is always recomputed from IsSelected.
            set { }
        }
    }
}
