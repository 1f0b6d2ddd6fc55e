/*
 * Position filter record holding symbol, broker, account and exchange. It copies values from
 * another record, clones itself and builds account, channel and position key strings. Its member
 * set matches IHedgePoolTemplate, with ToPositionKey in place of ToPoolKey.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

/*
 * 持仓过滤条件的实体接口
 */

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IPositionTemplate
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

        void               update(IPositionTemplate position);

        IPositionTemplate  clone();

        string             ToAccountKey();

        string             ToChannelKey();

        string             ToPositionKey();

        /// <summary>
        /// Key has its own setter, apart from the parameterless key builders.
        /// </summary>
        string             Key { get; set; }
        #endregion
    }
}
