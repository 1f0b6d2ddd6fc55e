/*
 * Pairs a DataObject message with an integer index, both public fields.
 */
using TCoreService;

namespace VolatilityTrend
{
   public  class ChangeMonthData
    {
        public DataObject MsgData;
        public int index;
    }
}
