/*
 * Keyed holder for one raw QuoteDataFuture together with a task delegate. Key and DedicateTask are
 * plain storage, and nothing here invokes the task.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Generic;
using TCQuoteWrapperAPILib;

namespace TCoreQuoteService
{
    public class QuoteFutRawDataContext : EPDedicatedEventBase
    {
        private QuoteDataFuture _value = null;
        private string _key = null;

        public override string Key
        {
            get
            {
                return _key;
            }

            set
            {
                _key = value;
            }
        }

        public override object Value
        {
            get
            {
                return _value;
            }

            set
            {
                // A value that is not a QuoteDataFuture, such as another quote type, is stored as
                // null by the as cast.
                _value = value as QuoteDataFuture;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask
        {
            get;
            set;
        }
    }

}
