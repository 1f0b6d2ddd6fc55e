using System;
using System.Collections.Generic;

namespace OptionsMatrix.Interface
{
    /// <summary>
    /// Told which symbols to subscribe and which to drop.
    /// </summary>
    public interface IDataProvider : IDisposable
    {
        void QuoteChange(List<string> sub, List<string> unSub);
    }
}
