/*
 * Implements IDataProvider with an empty constructor and Dispose, and a QuoteChange that takes
 * subscribe and unsubscribe symbol lists and does nothing with them.
 */
using OptionsMatrix.Interface;
using System.Collections.Generic;

namespace OptionsMatrix.Model
{
    class DataProvider : IDataProvider
    {
        public DataProvider()
        {
        }
        public void Dispose()
        {
        }
        public void QuoteChange(List<string> sub, List<string> unSub)
        {
        }
    }
}
