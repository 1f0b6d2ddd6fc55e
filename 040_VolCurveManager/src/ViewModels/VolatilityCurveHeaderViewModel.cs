/*
 * Backs the header row of one expiry in the volatility-curve view. Each bound property wraps a
 * field of a display model and raises a change notification only when the value really changes. A
 * second model stores the saved curve, and "-" in all nine of its fields means nothing has been
 * saved. Child rows are registered per FitType; expanding the header shows them. The User child is
 * the editable curve that the Save, Lock, Delete and Snap commands copy into or out of the store,
 * and each action raises an event carrying Expiry so the owner can persist, delete or fetch data.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VolCurveManager.Enum;
using VolCurveManager.Models;
using VolCurveManager.Utility;
using Puzzle.Predefine.Command;

namespace VolCurveManager.ViewModels
{
    class VolatilityCurveHeaderViewModel : BindableBase
    {
        /// <summary>
        /// Every string event receives this row's Expiry at the time it is raised; each is raised
        /// only when it has a subscriber.
        /// </summary>
        public event Action<string> OnMonthClick;
        public event Action<string> OnRequestHistorical;
        public event Action<string> OnSnappedAutofit;
        public event Action<string> OnSnappedSettle;
        public event Action<string> OnDeleted;
        public event Action<string> OnSaved;
        /// <summary>
        /// Carries no argument; raised when the show-month checkbox command runs.
        /// </summary>
        public event Action OnShowMonthClick;

        private readonly RelayCommand m_objIsExpandCommand;
        private readonly RelayCommand m_objLockCommand;
        private readonly RelayCommand m_objSaveCommand;
        private readonly RelayCommand m_objDeleteCommand;
        private readonly RelayCommand m_objSnapToAutofitCommand;
        private readonly RelayCommand m_objSnapToSettleCommand;
        private readonly RelayCommand m_objSnapToHistoricalCommand;
        private readonly RelayCommand m_objMonthCommand;
        private readonly RelayCommand m_objIsShowMonthChangedCommand;

        /// <summary>
        /// Backs every bound property and holds what the header displays.
        /// </summary>
        private VolatilityCurveHeader m_objHeaderModel = new VolatilityCurveHeader();
        /// <summary>
        /// Holds the last saved curve values. Lock copies them back into the User child, and
        /// IsStoreEmpty checks them to decide whether Save and Delete are enabled.
        /// </summary>
        private VolatilityCurveHeader m_objStoreModel = new VolatilityCurveHeader();

        /// <summary>
        /// One child per FitType. Adding a second child of the same type replaces the entry, but
        /// the earlier child keeps its cell-click handler.
        /// </summary>
        private Dictionary<FitType, VolatilityCurveDataViewModel> m_mapChild
                    = new Dictionary<FitType, VolatilityCurveDataViewModel>();

        /// <summary>
        /// The brush is created through the dispatcher so that it belongs to the UI thread even
        /// when the view model is built on another thread. Invoke waits, so ExpiryColor is set
        /// before construction continues, and Application.Current must exist.
        /// </summary>
        public VolatilityCurveHeaderViewModel()
        {
            this.IsSelected = false;

            Application.Current.Dispatcher.Invoke(() =>
            {
                this.ExpiryColor = new SolidColorBrush(Colors.White);
            });

            // "-" is the placeholder for values not yet received; IVChanged starts blank.
            this.m_objHeaderModel.Expiry = "-";
            this.m_objHeaderModel.IV = "-";
            this.m_objHeaderModel.IVChanged = "";
            this.m_objHeaderModel.Price = "-";
            this.m_objHeaderModel.Spd = "-";
            this.m_objHeaderModel.SpdPercent = "-";
            this.m_objHeaderModel.ATV = "-";
            this.m_objHeaderModel.ATVPercent = "-";
            this.m_objHeaderModel.Days = "-";
            this.m_objHeaderModel.FitType = FitType.None;
            this.m_objHeaderModel.IVChangedType = ChangedType.Par;
            this.m_objHeaderModel.QuoteChangedType = ChangedType.Par;
            this.m_objHeaderModel.IsExpand = false;
            this.m_objHeaderModel.IsLock = true;
            this.m_objHeaderModel.IsHot = false;
            this.m_objHeaderModel.IsShowMonth = false;
            this.m_objHeaderModel.IsShowMonthEnable = true;

            // Only these fields start as "-", so IsStoreEmpty is true until SetStoreData or Save
            // fills them.
            this.m_objStoreModel.Price = "-";
            this.m_objStoreModel.IV = "-";
            this.m_objStoreModel.PSkw = "-";
            this.m_objStoreModel.CSkw = "-";
            this.m_objStoreModel.Spd = "-";
            this.m_objStoreModel.SpdPercent = "-";
            this.m_objStoreModel.Days = "-";
            this.m_objStoreModel.QuoteChanged = "-";
            this.m_objStoreModel.ATV = "-";
            this.m_objStoreModel.ATVPercent = "-";
            this.m_objStoreModel.IsShowMonth = false;

            // No child has been added yet, so GetChild returns null here and this call changes
            // nothing.
            this.ResetUserValue();

            this.m_objIsExpandCommand = new RelayCommand(() => this.OnIsExpandClick());
            this.m_objLockCommand = new RelayCommand(() => this.OnLockClick());
            this.m_objSaveCommand = new RelayCommand(() => this.OnSaveClick());
            this.m_objDeleteCommand = new RelayCommand(() => this.OnDeleteClick());
            this.m_objSnapToAutofitCommand = new RelayCommand(() => this.OnSnapToAutofit());
            this.m_objSnapToSettleCommand = new RelayCommand(() => this.OnSnapToSettle());
            this.m_objSnapToHistoricalCommand = new RelayCommand(() => this.OnSnapToHistorical());
            this.m_objMonthCommand = new RelayCommand(() => this.OnMonthNotify());
            this.m_objIsShowMonthChangedCommand = new RelayCommand(() => this.OnIsShowMonthChanged());
        }

        /// <summary>
        /// Like DeleteIsEnabled and IsExpand, a real change here also calls UpdateChildDisplay,
        /// which re-applies IsExpand to every child.
        /// </summary>
        public bool SaveIsEnabled
        {
            get
            {
                return this.m_objHeaderModel.SaveIsEnabled;
            }
            set
            {
                if (this.m_objHeaderModel.SaveIsEnabled == value)
                {
                    return;
                }

                this.m_objHeaderModel.SaveIsEnabled = value;
                this.UpdateChildDisplay();
                this.RaisePropertyChanged("SaveIsEnabled");
            }
        }

        public bool DeleteIsEnabled
        {
            get
            {
                return this.m_objHeaderModel.DeleteIsEnabled;
            }
            set
            {
                if (this.m_objHeaderModel.DeleteIsEnabled == value)
                {
                    return;
                }

                this.m_objHeaderModel.DeleteIsEnabled = value;
                this.UpdateChildDisplay();
                this.RaisePropertyChanged("DeleteIsEnabled");
            }
        }

        public bool IsExpand
        {
            get
            {
                return this.m_objHeaderModel.IsExpand;
            }
            set
            {
                if (this.m_objHeaderModel.IsExpand == value)
                {
                    return;
                }

                this.m_objHeaderModel.IsExpand = value;
                this.UpdateChildDisplay();
                this.RaisePropertyChanged("IsExpand");
            }
        }

        public bool IsLock
        {
            get
            {
                return this.m_objHeaderModel.IsLock;
            }
            set
            {
                if (this.m_objHeaderModel.IsLock == value)
                {
                    return;
                }

                this.m_objHeaderModel.IsLock = value;
                this.RaisePropertyChanged("IsLock");
            }
        }

        /// <summary>
        /// Selecting forces the month display on and disables its checkbox; deselecting only
        /// re-enables the checkbox and leaves IsShowMonth as it was.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.m_objHeaderModel.IsSelected;
            }
            set
            {
                if (this.m_objHeaderModel.IsSelected == value)
                {
                    return;
                }

                this.m_objHeaderModel.IsSelected = value;
                this.UpdateShowMonthStatus();
                this.RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsHot
        {
            get
            {
                return this.m_objHeaderModel.IsHot;
            }
            set
            {
                if (this.m_objHeaderModel.IsHot == value)
                {
                    return;
                }

                this.m_objHeaderModel.IsHot = value;
                this.RaisePropertyChanged("IsHot");
            }
        }

        public bool IsShowMonth
        {
            get
            {
                return this.m_objHeaderModel.IsShowMonth;
            }
            set
            {
                if (this.m_objHeaderModel.IsShowMonth == value)
                {
                    return;
                }

                this.m_objHeaderModel.IsShowMonth = value;
                this.RaisePropertyChanged("IsShowMonth");
            }
        }

        public bool IsShowMonthEnable
        {
            get
            {
                return this.m_objHeaderModel.IsShowMonthEnable;
            }
            set
            {
                if (this.m_objHeaderModel.IsShowMonthEnable == value)
                {
                    return;
                }

                this.m_objHeaderModel.IsShowMonthEnable = value;
                this.RaisePropertyChanged("IsShowMonthEnable");
            }
        }

        public string Expiry
        {
            get
            {
                return this.m_objHeaderModel.Expiry;
            }
            set
            {
                if (this.m_objHeaderModel.Expiry == value)
                {
                    return;
                }

                this.m_objHeaderModel.Expiry = value;
                this.RaisePropertyChanged("Expiry");
            }
        }

        public string Price
        {
            get
            {
                return this.m_objHeaderModel.Price;
            }
            set
            {
                if (this.m_objHeaderModel.Price == value)
                {
                    return;
                }

                this.m_objHeaderModel.Price = value;
                this.RaisePropertyChanged("Price");
            }
        }

        public string PriceChanged
        {
            get
            {
                return this.m_objHeaderModel.PriceChanged;
            }
            set
            {
                if (this.m_objHeaderModel.PriceChanged == value)
                {
                    return;
                }

                this.m_objHeaderModel.PriceChanged = value;
                this.RaisePropertyChanged("PriceChanged");
            }
        }

        public string QuoteChanged
        {
            get
            {
                return this.m_objHeaderModel.QuoteChanged;
            }
            set
            {
                if (this.m_objHeaderModel.QuoteChanged == value)
                {
                    return;
                }

                this.m_objHeaderModel.QuoteChanged = value;
                this.RaisePropertyChanged("QuoteChanged");
            }
        }

        public string IV
        {
            get
            {
                return this.m_objHeaderModel.IV;
            }
            set
            {
                if (this.m_objHeaderModel.IV == value)
                {
                    return;
                }

                this.m_objHeaderModel.IV = value;
                this.RaisePropertyChanged("IV");
            }
        }

        public string IVChanged
        {
            get
            {
                return this.m_objHeaderModel.IVChanged;
            }
            set
            {
                if (this.m_objHeaderModel.IVChanged == value)
                {
                    return;
                }

                this.m_objHeaderModel.IVChanged = value;
                this.RaisePropertyChanged("IVChanged");
            }
        }

        public string PSkw
        {
            get
            {
                return this.m_objHeaderModel.PSkw;
            }

            set
            {
                if (this.m_objHeaderModel.PSkw == value)
                {
                    return;
                }

                this.m_objHeaderModel.PSkw = value;
                this.RaisePropertyChanged("PSkw");
            }
        }

        public string CSkw
        {
            get
            {
                return this.m_objHeaderModel.CSkw;
            }

            set
            {
                if (this.m_objHeaderModel.CSkw == value)
                {
                    return;
                }

                this.m_objHeaderModel.CSkw = value;
                this.RaisePropertyChanged("CSkw");
            }
        }

        public string Spd
        {
            get
            {
                return this.m_objHeaderModel.Spd;
            }
            set
            {
                if (this.m_objHeaderModel.Spd == value)
                {
                    return;
                }

                this.m_objHeaderModel.Spd = value;
                this.RaisePropertyChanged("Spd");
            }
        }

        public string SpdPercent
        {
            get
            {
                return this.m_objHeaderModel.SpdPercent;
            }
            set
            {
                if (this.m_objHeaderModel.SpdPercent == value)
                {
                    return;
                }

                this.m_objHeaderModel.SpdPercent = value;
                this.RaisePropertyChanged("SpdPercent");
            }
        }

        public string Days
        {
            get
            {
                return this.m_objHeaderModel.Days;
            }
            set
            {
                if (this.m_objHeaderModel.Days == value)
                {
                    return;
                }

                this.m_objHeaderModel.Days = value;
                this.RaisePropertyChanged("Days");
            }
        }

        public string ATV
        {
            get
            {
                return this.m_objHeaderModel.ATV;
            }
            set
            {
                if (this.m_objHeaderModel.ATV == value)
                {
                    return;
                }

                this.m_objHeaderModel.ATV = value;
                this.RaisePropertyChanged("ATV");
            }
        }

        public string ATVPercent
        {
            get
            {
                return this.m_objHeaderModel.ATVPercent;
            }
            set
            {
                if (this.m_objHeaderModel.ATVPercent == value)
                {
                    return;
                }

                this.m_objHeaderModel.ATVPercent = value;
                this.RaisePropertyChanged("ATVPercent");
            }
        }

        /// <summary>
        /// Brushes compare by reference, so assigning a new brush of the same color still raises a
        /// change.
        /// </summary>
        public SolidColorBrush ExpiryColor
        {
            get
            {
                return this.m_objHeaderModel.ExpiryColor;
            }
            set
            {
                if (this.m_objHeaderModel.ExpiryColor == value)
                {
                    return;
                }

                this.m_objHeaderModel.ExpiryColor = value;
                this.RaisePropertyChanged("ExpiryColor");
            }
        }

        public FitType FitType
        {
            get
            {
                return this.m_objHeaderModel.FitType;
            }
            set
            {
                if (this.m_objHeaderModel.FitType == value)
                {
                    return;
                }

                this.m_objHeaderModel.FitType = value;
                this.RaisePropertyChanged("FitType");
            }
        }

        public ChangedType IVChangedType
        {
            get
            {
                return this.m_objHeaderModel.IVChangedType;
            }
            set
            {
                if (this.m_objHeaderModel.IVChangedType == value)
                {
                    return;
                }

                this.m_objHeaderModel.IVChangedType = value;
                this.RaisePropertyChanged("IVChangedType");
            }
        }

        public ChangedType PriceChangedType
        {
            get
            {
                return this.m_objHeaderModel.PriceChangedType;
            }
            set
            {
                if (this.m_objHeaderModel.PriceChangedType == value)
                {
                    return;
                }

                this.m_objHeaderModel.PriceChangedType = value;
                this.RaisePropertyChanged("PriceChangedType");
            }
        }

        public ChangedType QuoteChangedType
        {
            get
            {
                return this.m_objHeaderModel.QuoteChangedType;
            }
            set
            {
                if (this.m_objHeaderModel.QuoteChangedType == value)
                {
                    return;
                }

                this.m_objHeaderModel.QuoteChangedType = value;
                this.RaisePropertyChanged("QuoteChangedType");
            }
        }

        public ICommand IsExpandCommand
        {
            get
            {
                return this.m_objIsExpandCommand;
            }
        }

        public ICommand LockCommand
        {
            get
            {
                return this.m_objLockCommand;
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return this.m_objSaveCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return this.m_objDeleteCommand;
            }
        }

        public ICommand SnapToAutofitCommand
        {
            get
            {
                return this.m_objSnapToAutofitCommand;
            }
        }

        public ICommand SnapToSettleCommand
        {
            get
            {
                return this.m_objSnapToSettleCommand;
            }
        }

        public ICommand SnapToHistoricalCommand
        {
            get
            {
                return this.m_objSnapToHistoricalCommand;
            }
        }

        public ICommand MonthCommand
        {
            get
            {
                return this.m_objMonthCommand;
            }
        }

        public ICommand IsShowMonthChangedCommand
        {
            get
            {
                return this.m_objIsShowMonthChangedCommand;
            }
        }

        /// <summary>
        /// Goes through the property so that the children's visibility follows.
        /// </summary>
        private void OnIsExpandClick()
        {
            this.IsExpand = !this.IsExpand;
        }

        /// <summary>
        /// Sets each child's IsShow to IsExpand. AddChild does not call it, so a newly added child
        /// keeps its own IsShow until the next call.
        /// </summary>
        public void UpdateChildDisplay()
        {
            foreach (KeyValuePair<FitType, VolatilityCurveDataViewModel> kvp in this.m_mapChild)
            {
                kvp.Value.IsShow = (this.IsExpand);
            }
        }

        public VolatilityCurveHeader getStoreData()
        {
            return this.m_objStoreModel;
        }

        /// <summary>
        /// Copies the nine curve fields into the store and, when registered, into the User child.
        /// Save and Delete enablement is left unchanged.
        /// </summary>
        public void SetStoreData(VolatilityCurveHeader objData)
        {
            VolatilityCurveDataViewModel objUserData = this.GetChild(FitType.User);
            GlobalFunction.CopyCurveData(this.m_objStoreModel, objData);

            if (objUserData != null)
            {
                GlobalFunction.CopyCurveData(objUserData, objData);
            }
        }

        /// <summary>
        /// Clears only the User child's fields to "-"; the store is untouched.
        /// </summary>
        private void ResetUserValue()
        {
            VolatilityCurveDataViewModel objUser = this.GetChild(FitType.User);

            if (objUser != null)
            {
                objUser.Price = "-";
                objUser.IV = "-";
                objUser.PSkw = "-";
                objUser.CSkw = "-";
                objUser.Spd = "-";
                objUser.Days = "-";
                objUser.SpdPercent = "-";
                objUser.ATV = "-";
                objUser.ATVPercent = "-";
            }
        }

        /// <summary>
        /// Empty only when all nine fields are exactly "-". An empty string or null counts as a
        /// value.
        /// </summary>
        private bool IsStoreEmpty()
        {
            if (this.m_objStoreModel.Price == "-"
                && this.m_objStoreModel.IV == "-"
                && this.m_objStoreModel.PSkw == "-"
                && this.m_objStoreModel.CSkw == "-"
                && this.m_objStoreModel.Spd == "-"
                && this.m_objStoreModel.SpdPercent == "-"
                && this.m_objStoreModel.Days == "-"
                && this.m_objStoreModel.ATV == "-"
                && this.m_objStoreModel.ATVPercent == "-")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-locking restores the stored values into the User child, discarding unsaved edits, and
        /// copies "-" when nothing is stored. Unlocking enables Save and Delete only when something
        /// is stored.
        /// </summary>
        private void OnLockClick()
        {
            this.IsLock = !this.IsLock;

            if (this.IsLock)
            {
                VolatilityCurveDataViewModel objUserData = this.GetChild(FitType.User);

                if (objUserData != null)
                {
                    GlobalFunction.CopyCurveData(objUserData, this.m_objStoreModel);
                }
            }
            else
            {
                if (this.IsStoreEmpty())
                {
                    this.EnableControl(false);
                }
                else
                {
                    this.EnableControl(true);
                }
            }

        }

        /// <summary>
        /// Also routes the child's cell clicks to OnMonthClick with this row's Expiry.
        /// </summary>
        public void AddChild(FitType enumType, VolatilityCurveDataViewModel objData)
        {
            this.m_mapChild[enumType] = objData;
            objData.OnCellClick += () =>
            {
                this.OnMonthNotify();
            };
        }

        public VolatilityCurveDataViewModel GetChild(FitType enumType)
        {
            if (this.m_mapChild.ContainsKey(enumType))
            {
                return this.m_mapChild[enumType];
            }

            return null;
        }

        /// <summary>
        /// The copy from User into the store must come before the emptiness check, so enablement
        /// reflects what was just saved. If the User fields are all "-", the store becomes empty
        /// and both buttons are disabled. OnSaved is raised last.
        /// </summary>
        private void OnSaveClick()
        {
            VolatilityCurveDataViewModel objUserData = this.GetChild(FitType.User);

            if (objUserData != null)
            {
                GlobalFunction.CopyCurveData(this.m_objStoreModel, objUserData);
            }

            if (this.IsStoreEmpty())
            {
                this.EnableControl(false);
            }
            else
            {
                this.EnableControl(true);
            }

            if (this.OnSaved != null)
            {
                this.OnSaved(this.Expiry);
            }
        }

        /// <summary>
        /// Enablement is judged on the store before the reset. This method clears only the User
        /// child and leaves any further deletion to the OnDeleted handler.
        /// </summary>
        private void OnDeleteClick()
        {
            if (this.IsStoreEmpty())
            {
                this.EnableControl(false);
            }
            else
            {
                this.EnableControl(true);
            }

            this.ResetUserValue();

            if (this.OnDeleted != null)
            {
                this.OnDeleted(this.Expiry);
            }
        }

        /// <summary>
        /// Copies the header's own displayed fields, which include all nine curve names, into the
        /// User child. Nothing happens, and no event is raised, without a User child.
        /// </summary>
        private void OnSnapToAutofit()
        {
            VolatilityCurveDataViewModel objUserData = this.GetChild(FitType.User);

            if (objUserData != null)
            {
                GlobalFunction.CopyCurveData(objUserData, this);
                this.EnableControl(true);

                if (this.OnSnappedAutofit != null)
                {
                    this.OnSnappedAutofit(this.Expiry);
                }
            }
        }

        /// <summary>
        /// Needs both the Settlement and User children; if either is missing, nothing is copied and
        /// no event is raised.
        /// </summary>
        private void OnSnapToSettle()
        {
            VolatilityCurveDataViewModel objSettle = this.GetChild(FitType.Settlement);
            VolatilityCurveDataViewModel objUserData = this.GetChild(FitType.User);

            if (objSettle != null && objUserData != null)
            {
                GlobalFunction.CopyCurveData(objUserData, objSettle);
                this.EnableControl(true);

                if (this.OnSnappedSettle != null)
                {
                    this.OnSnappedSettle(this.Expiry);
                }
            }
        }

        /// <summary>
        /// Enables Save and Delete before any data arrives; the historical values come from whoever
        /// handles OnRequestHistorical.
        /// </summary>
        private void OnSnapToHistorical()
        {
            this.EnableControl(true);

            if (this.OnRequestHistorical != null)
            {
                this.OnRequestHistorical(this.Expiry);
            }
        }

        /// <summary>
        /// Reached from MonthCommand and from any registered child's cell click.
        /// </summary>
        private void OnMonthNotify()
        {
            if (this.OnMonthClick != null)
            {
                this.OnMonthClick(this.Expiry);
            }
        }

        private void OnIsShowMonthChanged()
        {
            if (this.OnShowMonthClick != null)
            {
                this.OnShowMonthClick();
            }
        }

        /// <summary>
        /// Each setter calls UpdateChildDisplay only when its value actually changes.
        /// </summary>
        private void EnableControl(bool bIsEnabled)
        {
            this.SaveIsEnabled = bIsEnabled;
            this.DeleteIsEnabled = bIsEnabled;
        }

        private void UpdateShowMonthStatus()
        {
            if (this.IsSelected)
            {
                this.IsShowMonth = true;
                this.IsShowMonthEnable = false;
            }
            else
            {
                this.IsShowMonthEnable = true;
            }
        }
    }
}
