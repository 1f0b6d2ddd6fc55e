/*
 * Holds a symbol and its display name for one entry in the sibling-contract list. It exposes a
 * Header that is derived from the symbol text.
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
using System.Windows.Threading;

namespace SymbolSearch.ViewModels
{
    public class SymbolItemViewModel : BindableBase
    {
        private string _Symbol;
        public string Symbol
        {
            get => this._Symbol;
            set
            {
                // Header is computed from Symbol, so a change to Symbol must also notify Header.
                this.SetProperty(ref this._Symbol, value);
                this.RaisePropertyChanged("Header");
            }
        }

        private string _Name;
        public string Name
        {
            get => this._Name;
            set => this.SetProperty(ref this._Name, value);
        }

        /// <summary>
        /// Drops the first two dot-separated segments and rejoins the rest. For example, "A.B.C.D"
        /// gives "C.D", and a symbol with two or fewer segments gives an empty string.
        /// </summary>
        public string Header
        {
            get
            {
                if (string.IsNullOrEmpty(Symbol))
                    return "";

                string[] strs = Symbol.Split(new char[] { '.' });

                string symbol = "";
                // The dot is added only between kept segments, so the result never starts with
                // one.
                for (int i = 2; i < strs.Length; i++)
                {
                    if (symbol.Length > 0)
                        symbol += ".";
                    symbol += strs[i];
                }
                return symbol;
            }
            set { }
        }

    }
}
