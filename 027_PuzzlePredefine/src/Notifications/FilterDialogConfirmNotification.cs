/*
 * Prism confirmation carrying selectable items. It starts unconfirmed, and SelectedItems
 * re-filters AllItems by IsSelected on every enumeration, so AllItems must be set first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Prism.Interactivity.InteractionRequest;

using Puzzle.Predefine.Common;


namespace Puzzle.Predefine.Notifications
{
    #pragma warning disable 1591

    public class FilterDialogConfirmNotification : Confirmation
    {
        public FilterDialogConfirmNotification()
        {
            Confirmed = false;
        }

        public ObservableCollection<SimpleListItem> AllItems { get; set; }

        public IEnumerable<SimpleListItem> SelectedItems { get { return AllItems.Where(p => p.IsSelected); } }
    }

    #pragma warning restore 1591
}
