/*
 * Symbol reference data contract. Two events signal readiness and updates, and a getter-only flag
 * exposes readiness as a value. Lookups return exchanges, class types, expiration dates,
 * underlyings, factors, tick sizes and paged search results. Exchange and class lists come either
 * in full or filtered by SymbolType.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using ExchangeInfo = Puzzle.Predefine.Domains.ExchangeInfo;

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    /// <summary>
    /// 是一个接口，详情请参阅ISymbolInfoService的声明
    /// </summary>
    public interface ISymbolInfoService
    {
        #region Properties
        /// <summary>
        /// Carries no arguments; readiness can also be read from IsSymbolInfoServiceReady.
        /// </summary>
        event Action                                       ServiceReady;

        /// <summary>
        /// Carries no payload, so handlers have to call the lookups again to see what changed.
        /// </summary>
        event Action                                       SymbolInfoUpdate;

        /// <summary>
        /// Getter-only, so through this contract readiness can be read but not set.
        /// </summary>
        bool                                               IsSymbolInfoServiceReady { get; }

        /// <summary>
        /// 获得所有交易所信息
        /// </summary>
        /// <returns>交易所信息</returns>
        List<ExchangeInfo>                                 GetAllExchangeInfos();
        
        /// <summary>
        /// The SymbolType-filtered form of GetAllExchangeInfos. ExchangeInfo here is the Domains
        /// type named by the using alias at the top.
        /// </summary>
        List<ExchangeInfo>                                 GetExchangeInfos(SymbolType symbolType);

        /// <summary>
        /// 获得所有品种的账户信息
        /// </summary>
        /// <returns>品种信息</returns>
        List<ClassTypeInfo>                                GetAllClassInfos();

        /// <summary>
        /// The SymbolType-filtered form of GetAllClassInfos.
        /// </summary>
        List<ClassTypeInfo>                                GetClassInfos(SymbolType symbolType);



        /// <summary>
        /// 获得某合约的到期日
        /// </summary>
        /// <param name="symbol">合约</param>
        /// <returns>到期日时间字符串</returns>
        string                                             GetExpirationDate(string symbol);

        /// <summary>
        /// 获得某合约的到期日
        /// </summary>
        /// <param name="symbol">合约</param>
        /// <returns>到期日时间字符串</returns>
        DateTime                                             GetExpirationDateByDateTime(string symbol);

        /// <summary>
        /// 获得根据名称返回并获得品种的基础登记。
        /// </summary>
        /// <param name="symbol">合约代码</param>
        /// <returns>某合约的基础对象</returns>
        string                                             GetUnderlying(string symbol);

        /// <summary>
        /// 通过Symbol取得 UnderLyingF
        /// </summary>
        /// <param name="symbol">合约代码</param>
        /// <returns>某合约的基础对象UF</returns>
        string                                             GetUnderlyingF(string symbol);

        /// <summary>
        /// 按交易所和交易品种，查询交易品种信息
        /// </summary>
        /// <param name="exchangeCode">交易所编码</param>
        /// <param name="classTypeInfoCode">交易品种编码</param>
        /// <returns>品种信息</returns>
        ClassTypeInfo                                      GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType);

        /// <summary>
        /// Returns a SymbolLookupStruct for one page, chosen by pageIndex and getCount, of the
        /// entries that match filterString.
        /// </summary>
        SymbolLookupStruct                                 SymbolLookup(int pageIndex, int getCount, string filterString);

        /// <summary>
        /// 按symbol取得ExchangeCode, ClassTypeInfoCode, ClassTypeInfo见GetAllBeans
        /// </summary>
        /// <param name="symbol">symbol</param>
        SymbolInfoBase                                     GetSymbolInfo(string symbol);

        /// <summary>
        /// 按symbol取得Factor(合约乘数直接取用不要再除以100)
        /// </summary>
        /// <param name="symbol">symbol</param>
        decimal                                            GetFactor(string symbol);
        
        /// <summary>
        /// 按symbol取得最小价位(保证金计算用的最小增量)
        /// </summary>
        /// <param name="symbol">symbol</param>
        decimal                                            GetTickSize(string symbol);
        
        /// <summary>
        /// 按symbol取得ADJ(是否产品)
        /// </summary>
        /// <param name="symbol">symbol</param>
        string                                             GetADJ(string symbol);

        /// <summary>
        /// Takes a SymbolInfoBase, unlike the string-keyed getters above it.
        /// </summary>
        bool IsHot(SymbolInfoBase symbolInfoBase);

        #endregion
    }
}
