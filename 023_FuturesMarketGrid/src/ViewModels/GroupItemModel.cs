/*
 * Group header row that adds a display name to the expander state and notifies bindings only when
 * the name changes. The grid view model creates one header per class type.
 */
using Prism.Mvvm;

namespace FuturesMarketGrid.ViewModels
{
    public class GroupItemModel : ExpanderModel
    {
        private string groupName;

        public string GroupName
        {
            get => groupName;

            set
            {
                if (this.groupName == value)
                {
                    return;
                }

                this.groupName = value;
                this.RaisePropertyChanged(nameof(GroupName));
            }
        }
    }
}
