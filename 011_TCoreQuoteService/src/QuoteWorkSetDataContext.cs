/*
 * Keyed work-set slot for one QuoteData plus a task delegate. Key and DedicateTask are only
 * stored, and nothing here invokes the task.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace TCoreQuoteService
{
    public class QuoteWorkSetDataContext : EPDedicatedEventBase
    {
        private QuoteData _value = null;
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
                // Any value that is not a QuoteData is stored as null by the as cast, without an
                // exception.
                _value = value as QuoteData;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }
}
