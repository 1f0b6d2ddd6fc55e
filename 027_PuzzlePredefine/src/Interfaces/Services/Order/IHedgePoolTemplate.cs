/*
 * Hedge-pool filter record identified by symbol, broker, account and exchange. It copies values
 * from another record, clones itself and builds account, channel and pool key strings.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

/*
 * Hedge池过滤条件的实体接口
 */

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IHedgePoolTemplate
    {
        #region Properties

        /// <summary>
        /// 合约代码
        /// </summary>
        string             Symbol { get; set; }

        /// <summary>
        /// BrokerID
        /// </summary>
        string             BrokerID { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        string             AccountID { get; set; }

        /// <summary>
        /// 交易所代码
        /// </summary>
        string             Exchange { get; set; }

        #endregion

        #region Public Methods

        void               update(IHedgePoolTemplate hedgePool);

        IHedgePoolTemplate clone();

        string             ToAccountKey();

        string             ToChannelKey();

        string             ToPoolKey();

        /// <summary>
        /// Key has its own getter and setter, apart from the parameterless To...Key builders.
        /// </summary>
        string             Key { get; set; }
        #endregion
    }
}
