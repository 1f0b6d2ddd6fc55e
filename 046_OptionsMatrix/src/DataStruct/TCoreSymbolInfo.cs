/*
 * A plain holder of six settable string fields; nothing here parses or checks them.
 */
using System;

namespace OptionsMatrix.DataStruct
{
    public class TCoreSymbolInfo
    {
        public string Month { get; set; }

        public string Strike { get; set; }

        public string Type { get; set; }

        public string Exchange { get; set; }

        public string Variety { get; set; }

        public string CallPut { get; set; }
    }
}
