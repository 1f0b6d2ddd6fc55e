using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces.Services.Order
{
	/// <summary>
	/// 资料服务
	/// </summary>
	public interface IAccountService
	{
		/// <summary>
		/// 获得资料
		/// </summary>
		/// <param name="brokerId">Broker索引</param>
		/// <param name="accountId">账号索引</param>
		/// <param name="orderExchange">交易所代码</param>
		/// <param name="symbolType">SymbolType</param>
		/// <returns>交易单元</returns>
		TradingAccount GetTradingAccount(string brokerId, string accountId, string orderExchange, SymbolType symbolType);

		/// <summary>
		/// accountKey is the combined key, as produced by IOrderService.GetAccountKey.
		/// </summary>
		TradingAccount GetTradingAccount(string accountKey);

		/// <summary>
		/// 取得指定市场之限价交易类型
		/// </summary>
		/// <param name="tradingAccount">委托帐户</param>
		/// <param name="symbol">symbol</param>
		/// <returns>TimeInForce</returns>
		string GetNoMarketTrans(TradingAccount tradingAccount, string symbol);

		/// <summary>
		/// 取得指定市场之限价交易类型
		/// </summary>
		/// <param name="brokerId">brokerId</param>
		/// <param name="accountId">accountId</param>
		/// <param name="symbol">symbol</param>
		/// <returns>TimeInForce</returns>
		string GetNoMarketTrans(string brokerId, string accountId, string symbol);

		/// <summary>
		/// 取得指定市场之有效期限
		/// </summary>
		/// <param name="tradingAccount">委托帐户</param>
		/// <param name="symbol">symbol</param>        
		/// <param name="synthetic">是否为式复合指令</param>
		/// <returns>TimeInForce</returns>
		string GetTimeInForce(TradingAccount tradingAccount, string symbol, int synthetic = 0);

		/// <summary>
		/// 取得指定市场之有效期限
		/// </summary>
		/// <param name="brokerId">brokerId</param>
		/// <param name="accountId">accountId</param>
		/// <param name="symbol">Symbol</param>
		/// <param name="synthetic">是否为式复合指令</param>
		/// <returns>TimeInForce</returns>
		string GetTimeInForce(string brokerId, string accountId, string symbol, int synthetic = 0);

		/// <summary>
		/// 取得指定市场之有效期限
		/// </summary>
		/// <param name="tradingAccount">委托帐户</param>
		/// <param name="symbol">symbol</param>
		/// <param name="orderType">委托类型</param>
		/// <param name="synthetic">是否为式复合指令</param>
		/// <returns>TimeInForce</returns>
		List<TimeInForce> GetTimeInForce(TradingAccount tradingAccount, string symbol, OrderType orderType, int synthetic = 0);

		/// <summary>
		/// 取得指定市场之有效期限
		/// </summary>
		/// <param name="brokerId">brokerId</param>
		/// <param name="accountId">accountId</param>
		/// <param name="symbol">symbol</param>
		/// <param name="orderType">委托类型</param>
		/// <param name="synthetic">是否为式复合指令</param>
		/// <returns>TimeInForce</returns>
		List<TimeInForce> GetTimeInForce(string brokerId, string accountId, string symbol, OrderType orderType, int synthetic = 0);
	}
}
