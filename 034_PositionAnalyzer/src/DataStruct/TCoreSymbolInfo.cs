/*
 * String fields that GlobalFunction.ParseTCoreSymbol fills from the dot-separated parts of a
 * symbol.
 */
namespace PositionAnalyzer.DataStruct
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
