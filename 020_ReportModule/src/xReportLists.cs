/*
 * Holds report rows of type T for binding. ReportList is the collection the view binds to, and a
 * second collection plus a string-keyed dictionary are kept beside it. ReportReset clears the
 * dictionary, sets ReportList to null and starts a new empty second collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;

namespace ReportModule
{
    /// <summary>
    /// 성능 이슈로 일단 보류한다.
    /// 예전에 사용하는 방식으로 사용한다.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class xReportLists<T> : BindableBase where T:IReportTemplate
    {
        private ObservableCollection<T> _reportList;
        public ObservableCollection<T> ReportList
        {
            get { return this._reportList; }
            set
            {
                // SetProperty raises PropertyChanged only when the new reference differs from the
                // stored one, so assigning the same collection again is silent.
                this.SetProperty(ref this._reportList, value);
            }
        }

        private ObservableCollection<T> _reportListTemp = new ObservableCollection<T>();


        //OrderID/그리드
        private Dictionary<string, T> _reportDict = new Dictionary<string, T>(); 

        /// <summary>
        /// After a reset ReportList is null, not empty, so bindings see no collection until a new
        /// one is assigned. The second collection is replaced rather than cleared, so any code
        /// still holding the old instance keeps its items.
        /// </summary>
        public void ReportReset()
        {
            _reportDict.Clear();
            ReportList = null;
            _reportListTemp = new ObservableCollection<T>();
        }       

        public void Feed(T report, string reportId, bool isLast, bool fromQuery)
        {
    

        }

        public void Feed(T report,string reportId, bool isLast, T parentReport)
        {
        }

        public void FeedUpdateAndRemove(T report, string reportId)
        {

        }
    }
}
