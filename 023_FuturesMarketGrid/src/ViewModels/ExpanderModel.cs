/*
 * Bindable state for a collapsible row: IsExpanded and IsShow both start false and raise a change
 * notification only when the new value differs. IsShow is virtual, so a subclass can change how it
 * is read or stored.
 */
using Prism.Mvvm;

namespace FuturesMarketGrid.ViewModels
{
    public class ExpanderModel : BindableBase
    {
        private bool isExpanded = false;

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        private bool isShow = false;

        public virtual bool IsShow
        {
            get { return isShow; }
            set
            {
                if (isShow != value)
                {
                    isShow = value;
                    RaisePropertyChanged(nameof(IsShow));
                }
            }
        }
    }
}
