/*
 * Margin record keyed by broker and account, with update, clone, account, channel and margin key
 * builders and a settable Key. Its members match IExerciseTmplate one for one, with the parameter
 * and return types changed.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IMarginTemplate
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

        void               update(IMarginTemplate position);

        IMarginTemplate    clone();

        string             ToAccountKey();

        string             ToChannelKey();

        string             ToMarginKey();

        string             Key { get; set; }
        #endregion
    }
}
