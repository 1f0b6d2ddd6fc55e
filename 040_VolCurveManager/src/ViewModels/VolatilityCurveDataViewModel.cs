/*
 * Backs one row of volatility curve values. It wraps a VolatilityCurveData model and exposes its
 * fields as bindable properties, and each setter skips both the assignment and the notification
 * when the value is unchanged. The constructor sets every text field to a "-" placeholder, FitType
 * to None, the change type to Par and IsShow to false. MonthCommand raises OnCellClick, and
 * whoever subscribes decides what to do.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using System.Windows.Input;
using VolCurveManager.Enum;
using VolCurveManager.Models;

namespace VolCurveManager.ViewModels
{
    internal class VolatilityCurveDataViewModel : BindableBase
    {
        /// <summary>
        /// Raised with no arguments and no sender, so a subscriber needs its own reference to know
        /// which row fired it.
        /// </summary>
        public event System.Action OnCellClick;

        /// <summary>
        /// The only store for this row's values; every property reads and writes this instance.
        /// </summary>
        private VolatilityCurveData m_objData = new VolatilityCurveData();
        private readonly RelayCommand m_objMonthCommand;


        public VolatilityCurveDataViewModel()
        {
            // These starting values stand for "no data yet"; because the setters compare values,
            // assigning "-" again later raises no notification.
            m_objData.FitType = FitType.None;
            m_objData.QuoteChangedType = ChangedType.Par;
            m_objData.Price = "-";
            m_objData.IV = "-";
            m_objData.PSkw = "-";
            m_objData.CSkw = "-";
            m_objData.Spd = "-";
            m_objData.SpdPercent = "-";
            m_objData.Days = "-";
            m_objData.QuoteChanged = "-";
            m_objData.ATV = "-";
            m_objData.ATVPercent = "-";
            m_objData.IsShow = false;

            // Created once and held readonly, so the MonthCommand binding always sees the same
            // instance.
            m_objMonthCommand = new RelayCommand(this.OnMonthNotify);
        }

        public FitType FitType {
            get { return m_objData.FitType; }
            set {
                if (m_objData.FitType.Equals(value)) return;
                m_objData.FitType = value;
                RaisePropertyChanged("FitType");
            }
        }

        public string Price {
            get { return m_objData.Price; }
            set {

                // String == compares contents, so a new quote carrying the same text raises no
                // PropertyChanged.
                if (m_objData.Price == value) return;
                m_objData.Price = value;
                RaisePropertyChanged("Price");
            }
        }
        public string IV {
            get { return m_objData.IV; }
            set {

                if (m_objData.IV == value) return;
                m_objData.IV = value;
                RaisePropertyChanged("IV");
            }
        }
        public string PSkw {
            get { return m_objData.PSkw; }
            set {

                if (m_objData.PSkw == value) return;
                m_objData.PSkw = value;
                RaisePropertyChanged("PSkw");
            }
        }
        public string CSkw {
            get { return m_objData.CSkw; }
            set {

                if (m_objData.CSkw == value) return;
                m_objData.CSkw = value;
                RaisePropertyChanged("CSkw");
            }
        }

        public string Spd {
            get { return m_objData.Spd; }
            set {

                if (m_objData.Spd == value) return;
                m_objData.Spd = value;
                RaisePropertyChanged("Spd");
            }
        }

        public string SpdPercent {
            get { return m_objData.SpdPercent; }
            set {

                if (m_objData.SpdPercent == value) return;
                m_objData.SpdPercent = value;
                RaisePropertyChanged("SpdPercent");
            }
        }

        public string QuoteChanged {
            get { return m_objData.QuoteChanged; }
            set {

                if (m_objData.QuoteChanged == value) return;
                m_objData.QuoteChanged = value;
                RaisePropertyChanged("QuoteChanged");
            }
        }

        public string Days {
            get { return m_objData.Days; }
            set {

                if (m_objData.Days == value) return;
                m_objData.Days = value;
                RaisePropertyChanged("Days");
            }
        }

        public string ATV {
            get { return m_objData.ATV; }
            set {

                if (m_objData.ATV == value) return;
                m_objData.ATV = value;
                RaisePropertyChanged("ATV");
            }
        }

        public string ATVPercent {
            get { return m_objData.ATVPercent; }
            set {

                if (m_objData.ATVPercent == value) return;
                m_objData.ATVPercent = value;
                RaisePropertyChanged("ATVPercent");
            }
        }

        public bool IsShow {
            get { return m_objData.IsShow; }
            set {

                if (m_objData.IsShow.Equals(value)) return;
                m_objData.IsShow = value;
                RaisePropertyChanged("IsShow");
            }
        }

        public bool IsSelected {
            // Always false and has no setter, so it never raises a change notification.
            get { return false; }
        }

        public ChangedType QuoteChangedType {
            get { return m_objData.QuoteChangedType; }
            set {

                if (m_objData.QuoteChangedType.Equals(value)) return;
                m_objData.QuoteChangedType = value;
                RaisePropertyChanged("QuoteChangedType");
            }
        }

        public ICommand MonthCommand {
            get { return m_objMonthCommand; }
        }

        private void OnMonthNotify() {
            // The null-conditional makes a click with no subscriber do nothing.
            OnCellClick?.Invoke();
        }
    }
}
