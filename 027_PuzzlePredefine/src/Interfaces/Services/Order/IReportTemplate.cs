/*
 * Report record. Unlike the other templates it has no fields, update or clone, only account,
 * channel and report key builders plus Key.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

/*
 * 回报实体(如委托回报等)的接口
 */

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IReportTemplate
    {
        #region Public Methods

        string             ToAccountKey();

        string             ToChannelKey();

        string             ToReportKey();

        string             Key { get; set; }

        #endregion
    }
}
