/*
 * Exercise record keyed by broker and account. It copies values from another record, clones itself
 * and builds account, channel and margin key strings. Key has its own setter.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IExerciseTmplate
    {
        #region Properties

        /// <summary>
        /// BrokerID
        /// </summary>
        string             BrokerID { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        string             AccountID { get; set; }

        #endregion

        #region Public Methods

        void               update(IExerciseTmplate position);

        IExerciseTmplate   clone();

        string             ToAccountKey();

        string             ToChannelKey();

        string             ToMarginKey();

        string             Key { get; set; }

        #endregion
    }
}
