/*
 * View model for the filter confirmation dialog under Prism interaction requests. Prism supplies
 * the notification and the FinishInteraction callback. The commands write either Confirmed or each
 * item's IsSelected, and Accept and Cancel then close the dialog through the callback.
 */
using System;

using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;

using Puzzle.Predefine.Notifications.Views;


namespace Puzzle.Predefine.Notifications.ViewModels
{
    #pragma warning disable 1591

    class FilterDialogConfirmViewModel : BindableBase, IInteractionRequestAware
    {
        private FilterDialogConfirmNotification notification;
        public FilterDialogConfirmViewModel()
        {
            AcceptCommand = new DelegateCommand(Accept);
            CancelCommand = new DelegateCommand(Cancel);
            SelectAllCommand = new DelegateCommand(SelectAll);
            SelectAllChecked = false;
        }



        public DelegateCommand SelectAllCommand { get; private set; }
        public DelegateCommand AcceptCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        public bool SelectAllChecked { get; set; }

        
        public void Accept()
        {
            if (notification != null)
            {
                notification.Confirmed = true;
            }
            // FinishInteraction must already be assigned, otherwise this call throws
            // NullReferenceException; the same holds in Cancel.
            FinishInteraction();
        }

        public void Cancel()
        {
            if (notification != null)
            {
                notification.Confirmed = false;
            }
            FinishInteraction();
        }

        /// <summary>
        /// Copies the current SelectAllChecked value to every item, so all items end up in the same
        /// state rather than being toggled individually.
        /// </summary>
        private void SelectAll()
        {
            if (notification != null)
            {
                foreach (var item in notification.AllItems)
                {
                    item.IsSelected = this.SelectAllChecked;
                }
            }
        }


        #region IInteractionRequestAware

        public Action FinishInteraction { get; set; }

        public INotification Notification
        {
            get { return notification; }
            set
            {
                // The as-cast turns any other notification type into null; after that the commands
                // only close the dialog and change nothing.
                notification = value as FilterDialogConfirmNotification;
                OnPropertyChanged(() => Notification);
            }
        }

        #endregion IInteractionRequestAware

    }

    #pragma warning restore 1591
}
