/*
 * Maps an instrument symbol to a trading account and resolves HOT and HOT2 symbols to concrete
 * contract months. GetAccount uses the symbol's prefix to pick a key in the ACCOUNT section of the
 * settings file at file. It then looks for the account in list_tradingAccount whose
 * "BrokerId-AccountId" matches the stored value. ConvertFromHOT asks Util for the instrument's
 * hot-month symbols. Both settings read from file and the account list are shared static state, so
 * they must be filled before GetAccount can return anything.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System.Collections.Generic;
using TCoreAPI;

namespace StrategyOrder
{
	public static class Common
	{
		#region 系統數值
		/// <summary>
		/// Path of the settings file that GetAccount reads; it stays empty until something assigns
		/// it.
		/// </summary>
		public static string file = "";
		public static string file_history = "";
		#endregion

		#region 資料
		/// <summary>
		/// Accounts searched by GetAccount; when several have the same broker and account pair, the
		/// first one in the list wins.
		/// </summary>
		public static List<TradingAccount> list_tradingAccount = new List<TradingAccount>();

		#endregion

		#region 方法
		/// <summary>
		/// 取得帳號
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public static TradingAccount GetAccount(string symbol)
		{
			TradingAccount account = null;
			string orderguid = "";
			// Stock, futures and options prefixes each pick their own key, but SSE and SZSE
			// futures and options share one key. A symbol that matches none of the prefixes leaves
			// orderguid empty, so the method returns null.
			if (symbol.StartsWith("TC.S.SSE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "SSE.S", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.SSE") || symbol.StartsWith("TC.O.SSE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "SSE.FO", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.CFFEX"))
			{
				orderguid = Util.ReadString("ACCOUNT", "CFFEX.F", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.CFFEX"))
			{
				orderguid = Util.ReadString("ACCOUNT", "CFFEX.O", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.S.SZSE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "SZSE.S", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.SZSE") || symbol.StartsWith("TC.O.SZSE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "SZSE.FO", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.SHFE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "SHFE.F", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.SHFE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "SHFE.O", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.DCE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "DCE.F", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.DCE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "DCE.O", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.CZCE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "CZCE.F", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.CZCE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "CZCE.O", "", file, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.INE"))
			{
				orderguid = Util.ReadString("ACCOUNT", "INE.F", "", file, "utf-8", 1024);
			}
			// The stored value is compared with "BrokerId-AccountId". For example, broker "B1" and
			// account "123" match the stored value "B1-123". If the value is empty or nothing
			// matches, the result is null.
			if (!string.IsNullOrEmpty(orderguid))
			{
				foreach (var item in list_tradingAccount)
				{
					if (item.BrokerId + "-" + item.AccountId == orderguid)
					{
						account = item;
						break;
					}
				}
			}
			return account;
		}

		/// <summary>
		/// 轉換成HOT商品
		/// </summary>
		/// <param name="strSymbol"></param>
		/// <returns></returns>
		public static string ConvertFromHOT(string strSymbol)
		{
			// Symbols with fewer than five dot-separated parts, or whose fifth part is neither HOT
			// nor HOT2, come back unchanged. For example, "TC.F.SHFE.rb.HOT" splits into five
			// parts and is replaced by that instrument's HotMonth.
			string result = strSymbol;
			string[] arySymbols = strSymbol.Split('.');
			if (arySymbols.Length > 4)
			{
				if (arySymbols[4] == "HOT")
				{
					result = Util.GetInstrumentInfo(strSymbol).HotMonth;
				}
				else if (arySymbols[4] == "HOT2")
				{
					result = Util.GetInstrumentInfo(strSymbol).HotMonth2;
				}
			}
			return result;
		}
		#endregion
	}
}
