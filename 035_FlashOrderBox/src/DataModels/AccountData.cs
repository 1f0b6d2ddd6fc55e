using FlashOrderBox.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;

namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// One sub-account of a group account, a row of the ladder's group grid: whether it takes part
    /// in the next order, its quantity or multiplier, the quantity it will order, and its position
    /// in the shown symbol (net position, today's net quantity).
    /// </summary>
    public class AccountData : BindableBase
    {
        private bool enable = true;
        private bool isEnabled = true;
        private int qtyOrMultiplier;
        private int orderQty;
        private int netPos;
        private int netQty;

        /// <summary>The ladder that shows the row; its quantity is the group order's base.</summary>
        public FlashOrderBoxView view;

        public AccountData(string brokerId, string accountId, string accountType, int qtyOrMultiplier, GrpAcctOrdTypeType grpAcctOrdType)
        {
            BrokerID = brokerId;
            Account = accountId;
            AccountType = accountType ?? "";
            this.qtyOrMultiplier = qtyOrMultiplier;
            GrpAcctOrdType = grpAcctOrdType;
        }

        public string BrokerID { get; }

        public string Account { get; }

        /// <summary>The markets the account trades: S, F and O letters.</summary>
        public string AccountType { get; }

        public GrpAcctOrdTypeType GrpAcctOrdType { get; }

        /// <summary>Sells of such an account always open a position.</summary>
        public bool ShortShell { get; set; }

        /// <summary>Whether the account sends its part of the next order (the row's check box).</summary>
        public bool Enable
        {
            get { return enable; }
            set
            {
                if (SetProperty(ref enable, value) && view != null)
                {
                    view.UpdateGroupAccountOrderQty();
                }
            }
        }

        /// <summary>Whether the account can trade the shown symbol at all.</summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value); }
        }

        /// <summary>The account's own quantity (AssignQty) or its multiplier of the ladder's quantity.</summary>
        public int QtyOrMultiplier
        {
            get { return qtyOrMultiplier; }
            set
            {
                if (SetProperty(ref qtyOrMultiplier, value) && view != null)
                {
                    view.UpdateGroupAccountOrderQty();
                }
            }
        }

        public int OrderQty
        {
            get { return orderQty; }
            set { SetProperty(ref orderQty, value); }
        }

        public int NetPos
        {
            get { return netPos; }
            set { SetProperty(ref netPos, value); }
        }

        public int NetQty
        {
            get { return netQty; }
            set { SetProperty(ref netQty, value); }
        }

        /// <summary>
        /// The quantity this account will order: its own quantity under AssignQty, its multiplier
        /// times the ladder's quantity under Multiplier, the ladder's quantity otherwise.
        /// </summary>
        public void CalcOrderQty()
        {
            int baseQty = view != null ? view.viewModel.NumberSetterControlViewModel.CurrentNumber : 0;
            switch (GrpAcctOrdType)
            {
                case GrpAcctOrdTypeType.AssignQty:
                    OrderQty = QtyOrMultiplier;
                    break;
                case GrpAcctOrdTypeType.Multiplier:
                    OrderQty = QtyOrMultiplier * baseQty;
                    break;
                default:
                    OrderQty = baseQty;
                    break;
            }
        }
    }
}
