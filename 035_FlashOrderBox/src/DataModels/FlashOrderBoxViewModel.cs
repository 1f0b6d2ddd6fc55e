/*
 * Holds the bindable display state of the flash order box: the quantity text and font size shown
 * on a button, bid and offer text, the flat and reverse enable flags, the three cancel buttons'
 * captions and enable flags, and a tick color. Every settable property goes through Prism's
 * SetProperty, so a binding is told of a change only when the assigned value differs from the
 * stored one. Captions are read from resources when the object is created, and the number setter's
 * child view model is created once and never replaced.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;
using FlashOrderBox.Views;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Media;

namespace FlashOrderBox.DataModels
{
    public class FlashOrderBoxViewModel : BindableBase
    {
        /// <summary>
        /// Created with the instance and get-only, so anything bound to it keeps the same child
        /// object for the life of this view model.
        /// </summary>
        public NumberSetterControlViewModel NumberSetterControlViewModel { get; }
            = new NumberSetterControlViewModel();

        /// <summary>
        /// Quantity is kept as text, starting at "1"; SetProperty compares strings, so assigning
        /// "1" again raises no notification.
        /// </summary>
        public string btn_ShowQty
        {
            get { return _Qty; }
            set { SetProperty(ref _Qty, value); }
        }
        private string _Qty = "1";

        public int btn_Fontsize
        {
            get { return _Fontsize; }
            set { SetProperty(ref _Fontsize, value); }
        }
        private int _Fontsize = 13;

        /// <summary>
        /// Backing field for OfferShow, declared ahead of BidShow; both start null until set.
        /// </summary>
        private string _OfferShow;
        public string BidShow
        {
            get { return _BidShow; }
            set { SetProperty(ref _BidShow, value); }
        }
        private string _BidShow;

        public string OfferShow
        {
            get { return _OfferShow; }
            set { SetProperty(ref _OfferShow, value); }
        }
        /// <summary>
        /// EnableFlat and EnableReverse both start false.
        /// </summary>
        public bool EnableFlat
        {
            get { return _EnableFlat; }
            set { SetProperty(ref _EnableFlat, value); }
        }

        private bool _EnableFlat;

        public bool EnableReverse
        {
            get { return _EnableReverse; }
            set { SetProperty(ref _EnableReverse, value); }
        }
        private bool _EnableReverse;
        /// <summary>
        /// Never initialized, so it starts at Visibility's default value, Visible.
        /// </summary>
        public Visibility QtyVisibility
        {
            get { return _QtyVisibility; }
            set { SetProperty(ref _QtyVisibility, value); }
        }
        private Visibility _QtyVisibility;
        public string CancelBuyText
        {
            get { return _CancelBuyText; }
            set { SetProperty(ref _CancelBuyText, value); }
        }
        /// <summary>
        /// Each cancel caption is read from resources once, when the object is created; a later
        /// resource change reaches the UI only if the property is assigned again.
        /// </summary>
        private string _CancelBuyText = I4Framework.Func.GetResource("FastOrderBox.k001").ToString();
        public string CancelSellText
        {
            get { return _CancelSellText; }
            set { SetProperty(ref _CancelSellText, value); }
        }
        private string _CancelSellText = I4Framework.Func.GetResource("FastOrderBox.k004").ToString();
        public string CancelAllText
        {
            get { return _CancelAllText; }
            set { SetProperty(ref _CancelAllText, value); }
        }
        private string _CancelAllText = I4Framework.Func.GetResource("FastOrderBox.k002").ToString();
        /// <summary>
        /// All three cancel enable flags start false.
        /// </summary>
        public bool CancelBuyEnable
        {
            get { return _CancelBuyEnable; }
            set { SetProperty(ref _CancelBuyEnable, value); }
        }
        private bool _CancelBuyEnable;
        public bool CancelSellEnable
        {
            get { return _CancelSellEnable; }
            set { SetProperty(ref _CancelSellEnable, value); }
        }
        private bool _CancelSellEnable;
        public bool CancelAllEnable
        {
            get { return _CancelAllEnable; }
            set { SetProperty(ref _CancelAllEnable, value); }
        }
        private bool _CancelAllEnable;
        public SolidColorBrush MergeTickColor
        {
            get { return _MergeTickColor; }
            set { SetProperty(ref _MergeTickColor, value); }
        }
        /// <summary>
        /// Starts as the brush held by the view's static OM_FG_Par at construction time.
        /// </summary>
        private SolidColorBrush _MergeTickColor = FlashOrderBoxView.OM_FG_Par;

    }
}
