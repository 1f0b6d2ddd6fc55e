/*
 * Turns a batch of position callbacks from the trade API wrapper into Position objects and hands
 * them to the order work set. OnPositionUpdate reads each index through GetAccountData and looks
 * up the display account under a reader lock on _AccountLock. It then fills one of three field
 * layouts chosen by the update type, and may attach long and short child rows to a detail record
 * held on both sides. Records that lack an exchange, broker or account are logged and dropped. The
 * rest are fed to _orderWorkSet only after the read loop ends, as AddAccountPositionCommand
 * values, and only the final one is flagged isLast.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Threading;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    //  Puzzle.Predefine.Interfaces.Services.Order.IAccountService
    public partial class TCoreOrderService
    {
        /// <summary>
        /// Turns one batch of position callbacks into Position records and queues them for account
        /// position processing. The type value picks one of three layouts: the summary update
        /// (ADI_UPD_POSITION), the open detail (ADI_UPD_POSITION_DETAIL) or the closed detail
        /// (ADI_UPD_POSITION_DETAIL_CLSOED). Any exception is logged and drops the whole batch,
        /// because queuing only starts after every index has been read.
        /// </summary>
        public void OnPositionUpdate(int type, String accountMask, int count)
        {
            // An empty batch returns at once. No command is queued, so no record is marked as the
            // last of a batch.
            if (count == 0) return;

            // One try block covers the reads, the conversions and the feed loop. A throw while
            // building records therefore queues nothing. A throw from Feed part-way through the
            // second loop leaves the commands already fed in the work set, and the remaining ones
            // are not fed.
            try
            {
                // Without a trade API handle nothing is read or queued, and the callback is
                // ignored silently.
                if (_tradeApi != null)
                {
                    // Holds the key of the record being built. It is reset for every index, then
                    // used for the parent, both child rows and the skip warning of that same
                    // record.
                    String str = string.Empty;
                    // This local list lives only for this call, so records are never carried
                    // between callbacks. It is filled by the read loop and emptied after the feed
                    // loop.
                    List<Position> receivedPositions = new List<Position>();
                    // Indexes run from 0 to count - 1. A negative count gives no iterations, so
                    // nothing is read or fed and no record is flagged isLast.
                    for (int i = 0; i < count; i++)
                    {
                        // A fresh ADIPosition is made for each index so that no field from the
                        // previous record can carry over into this one.
                        TCTradeWrapperAPILib.ADIPosition adiPosition = new TCTradeWrapperAPILib.ADIPosition();
                        // A zero return ends the read loop early. Records already collected for
                        // lower indexes are still queued below, and the last of them is flagged
                        // isLast.
                        if (_tradeApi.GetAccountData(type, i, accountMask, adiPosition) == 0)
                        {
                            // Leaving at the first zero return means later indexes are never asked
                            // for. For example, with count 5 and a zero return at index 2, only
                            // indexes 0 and 1 can be queued, even if indexes 3 and 4 would have
                            // read.
                            break;
                        }
                        //根据新框架重构代码 begin
                        str = String.Empty;
                        // Multi-leg records get a Position built too; mustis marks them and
                        // fills their leg symbols below.
                        bool mustis = IsMultiLegs(adiPosition.SecurityType);
                        {
                            // The record key is built from exchange, symbol, broker and account
                            // through Position.KeyFormat. The long and short detail rows reuse the
                            // same key.
                            str = String.Format(Position.KeyFormat, adiPosition.Exchange, adiPosition.Symbol, adiPosition.BrokerID,
                                adiPosition.Account);

                            int val = 0;
                            // The display-name map is keyed as "BrokerID-Account". An account with
                            // no entry shows its raw account string.
                            String tempKey = $"{adiPosition.BrokerID}-{adiPosition.Account}";
                            // Starts empty and only changes inside the guarded lookup. If
                            // ContainsKey or the indexer throws, the record keeps an empty
                            // ShowAccount rather than the raw account.
                            String showAccount = "";
                            // The reader lock waits with no timeout (-1). The release sits after
                            // the try/catch, so a lookup failure is logged and the lock is still
                            // released.
                            this._AccountLock.AcquireReaderLock(-1);
                            // The try covers only the dictionary access, so an error here is
                            // logged and the record is still built. The outer catch is not
                            // reached.
                            try
                            {

                                // Both the key test and the indexer run while the reader lock is
                                // held. For example, broker "B1" with account "123" looks up
                                // "B1-123". If that key is absent, "123" is shown as it stands.
                                showAccount = _accountsShowName.ContainsKey(tempKey)
                                    ? _accountsShowName[tempKey]
                                    : adiPosition.Account;

                            }
                            catch (Exception err)
                            {
                                // Logged with this instance as the source. Processing then
                                // continues with whatever showAccount holds at that moment.
                                _logManager.Error(this, err);
                            }

                            // The lock is released before any Position field is set, so the
                            // conversion helpers and the resource lookups below never run while
                            // the account map is locked.
                            this._AccountLock.ReleaseReaderLock();
                            //从IDT拿到的账号是跟raw显示相同的账号要显示成t7账号，根据BrokerID-Account取map，这个map是登录成功后发送的
                            Position position = new Position();

                            // The summary branch fills only today/yesterday quantities, P&L,
                            // greeks and time values. The detail branches below fill a different
                            // set of fields.
                            if (type == (int)ADITransactionType.ADI_UPD_POSITION)
                            {
                                // The raw type is stored on the record so that consumers of the
                                // queued command can tell a summary from an open or closed detail
                                // without looking at field contents.
                                position.iUpdateType = type;
                                position.Key = str;
                                position.LoginID = adiPosition.LoginID;
                                position.BrokerID = adiPosition.BrokerID;
                                position.AccountID = adiPosition.Account;
                                position.ShowAccount = showAccount;
                                position.Exchange = adiPosition.Exchange;
                                position.Security = adiPosition.Security;
                                position.Symbol = adiPosition.Symbol;
                                // SecurityType goes through GetSymbolType in every layout,
                                // including both child rows, so a change to that mapping reaches
                                // all of them.
                                position.SymbolType = GetSymbolType(adiPosition.SecurityType);

                                // Quantity, SumLongQty and SumShortQty are forced to zero here.
                                // That keeps summary records out of the long/short split further
                                // down, which needs both sums above zero.
                                position.Quantity = 0;
                                position.SumLongQty = 0;
                                position.SumShortQty = 0;
                                // Today's buy, sell and total quantities are copied from typed
                                // fields, not read from item strings, so they need no parsing.
                                position.TodayBuyQty = adiPosition.TdBuyQty;
                                position.TodaySellQty = adiPosition.TdSellQty;
                                position.TodayTotalQty = adiPosition.TdTotalQty;
                                // Net today quantity is buys minus sells. For example, 5 bought
                                // and 3 sold gives 2, and 3 bought and 5 sold gives -2.
                                position.TodayNetQty = position.TodayBuyQty - position.TodaySellQty;

                                position.OpenVolume = adiPosition.OpenVolume;
                                position.CloseVolume = adiPosition.CloseVolume;

                                position.Exchange = adiPosition.Exchange;
                                position.Security = adiPosition.Security;
                                position.Security2 = adiPosition.Security2;
                                // Month and call/put are taken for both legs (the suffix 2 is the
                                // second leg). Single-leg records simply carry whatever the API
                                // puts in the second-leg fields.
                                position.Month = adiPosition.Month;
                                position.Month2 = adiPosition.Month2;
                                position.CallPut = adiPosition.CallPut;
                                position.CallPut2 = adiPosition.CallPut2;
                                // Strike text uses display mode -1, the same mode used for
                                // settlement prices. Amounts use -3 and average prices use -2.
                                position.StrikeString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.StrikePrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);
                                // The second-leg strike text uses the same format index as the
                                // first-leg strike, so both legs always display with matching
                                // precision.
                                position.Strike2String = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.StrikePrice2, (int)DigitalFormatIndex.CommonWithSymbolDigit);

                                // yLongQty is scratch space reused for four integer items in turn.
                                // Each result is copied into its own field right after parsing, so
                                // reusing it cannot mix values between items.
                                var yLongQty = 0;
                                // A missing or non-numeric item makes TryParse write 0, so that
                                // quantity reads as zero instead of throwing.
                                int.TryParse(adiPosition.GetItemData("YdOrgLongQty"), out yLongQty);
                                position.YdOrgLongQty = yLongQty;
                                yLongQty = 0;
                                int.TryParse(adiPosition.GetItemData("YdOrgShortQty"), out yLongQty);
                                position.YdOrgShortQty = yLongQty;
                                // Yesterday's original quantity is signed long minus short. For
                                // example, 4 long and 6 short gives -2.
                                position.YdOrgQty = position.YdOrgLongQty - position.YdOrgShortQty;

                                yLongQty = 0;
                                int.TryParse(adiPosition.GetItemData("TdOpenQty"), out yLongQty);
                                // For example, an item string "12" stores 12, while "" or "abc"
                                // stores 0 through the failed TryParse.
                                position.TdOpenQty = yLongQty;

                                yLongQty = 0;
                                int.TryParse(adiPosition.GetItemData("TdCloseQty"), out yLongQty);
                                position.TdCloseQty = yLongQty;

                                // The decimal and the display text for each item are converted
                                // separately from the same raw item string. A change to one
                                // conversion does not change the other.
                                position.TdBSPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdBSPnL"));
                                // Profit items arrive as strings and go through the string
                                // overload of TCoreConvertToDecimal with the record's symbol, so
                                // their scaling follows that symbol.
                                position.TdBuyPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdBuyPnL"));
                                position.TdSellPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdSellPnL"));
                                position.YdOrgPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                      adiPosition.GetItemData("YdOrgPnL"));
                                position.YdOrgLongPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgLongPnL"));
                                position.YdOrgShortPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgShortPnL"));
                                //greeks 汇总相关信息
                                position.PosDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("PosDelta"));
                                // Property names and item keys differ for the yesterday values:
                                // YdPosDelta reads the "YdOrgPosDelta" item. The same pattern
                                // holds for every Yd greek, time value and theoretical profit
                                // below. Keep both sides in step when renaming.
                                position.TdPosDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdPosDelta"));
                                position.YdPosDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgPosDelta"));

                                // The "$"-prefixed items are read under the exact key strings
                                // shown. Plain, Td and YdOrg variants each go to their own
                                // property.
                                position.DDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Delta"));
                                position.TdDDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Delta"));
                                position.YdDDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Delta"));

                                position.DGamma = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Gamma"));
                                position.TdDGamma = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Gamma"));
                                position.YdDGamma = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Gamma"));

                                position.DVega = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Vega"));
                                position.TdDVega = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Vega"));
                                position.YdDVega = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Vega"));

                                position.DTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Theta"));
                                // Theta is the only greek here that also has long and short
                                // variants. Delta, gamma, vega and rho come only as total, today
                                // and yesterday.
                                position.DLongTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("$LongTheta"));
                                position.DShortTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("$ShortTheta"));
                                position.TdDTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Theta"));
                                position.YdDTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Theta"));

                                position.DRho = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Rho"));
                                position.TdDRho = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Rho"));
                                position.YdDRho = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Rho"));

                                // Time values follow the same five-way split as theta: total,
                                // long, short, today and yesterday original.
                                position.TimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TimeValue"));
                                position.LongTimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("LongTimeValue"));
                                position.ShortTimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("ShortTimeValue"));
                                position.TdTimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdTimeValue"));
                                position.YdTimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgTimeValue"));

                                // Theoretical profits mirror the real profit items above, with
                                // today buy/sell and yesterday long/short parts.
                                position.TheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TheoPnL"));
                                position.TdBSTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdBSTheoPnL"));
                                position.TdBuyTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdBuyTheoPnL"));
                                position.TdSellTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdSellTheoPnL"));
                                position.YdTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgTheoPnL"));
                                position.YdLongTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgLongTheoPnL"));
                                position.YdShortTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgShortTheoPnL"));

                                //greeks 汇总相关显示信息
                                position.PosDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("PosDelta"), (int)DigitalFormatIndex.MarginIsInteger);
                                // Every display string rereads the raw item and formats it with
                                // the MarginIsInteger format index. It does not reuse the decimal
                                // stored just above.
                                position.TdPosDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdPosDelta"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdPosDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgPosDelta"), (int)DigitalFormatIndex.MarginIsInteger);

                                position.DDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Delta"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdDDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Delta"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdDDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Delta"), (int)DigitalFormatIndex.MarginIsInteger);

                                position.DGammaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Gamma"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdDGammaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Gamma"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdDGammaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Gamma"), (int)DigitalFormatIndex.MarginIsInteger);

                                position.DVegaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Vega"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdDVegaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Vega"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdDVegaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Vega"), (int)DigitalFormatIndex.MarginIsInteger);

                                position.DThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Theta"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.DLongThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("$LongTheta"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.DShortThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("$ShortTheta"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdDThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Theta"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdDThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Theta"), (int)DigitalFormatIndex.MarginIsInteger);

                                position.DRhoString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("$Rho"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdDRhoString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("Td$Rho"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdDRhoString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrg$Rho"), (int)DigitalFormatIndex.MarginIsInteger);

                                position.TimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("TimeValue"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.LongTimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("LongTimeValue"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.ShortTimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("ShortTimeValue"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdTimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdTimeValue"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdTimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgTimeValue"), (int)DigitalFormatIndex.MarginIsInteger);

                                position.TheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("TheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdBSTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdBSTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdBuyTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdBuyTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.TdSellTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("TdSellTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdLongTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgLongTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                position.YdShortTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                    adiPosition.GetItemData("YdOrgShortTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);

                                // TodayProfit is set on summary records here and on open detail
                                // records in the other branch, from the same item key, so both
                                // layouts expose it.
                                position.TodayProfit = TCoreConvertToDecimal(adiPosition.Symbol,
                                    adiPosition.GetItemData("TodayProfit"));
                                position.TodayProfitString = TCoreConvertToDisplay(adiPosition.Symbol,
                                                                    adiPosition.GetItemData("TodayProfit"), (int)DigitalFormatIndex.MarginIsInteger);

                                // The working quantity is worked out only after the summary fields
                                // above are set, and only for summary updates.
                                this.GetWorkingQty(position);
                            }
                            else
                            {
                                // The open and the closed detail share this setup block. It stores
                                // the same update type marker as the summary branch, then unpacks
                                // the timestamp, which the summary branch never sets.
                                position.iUpdateType = type;
                                // The transaction date is unpacked as year*10000 + month*100 +
                                // day, and the time as hour*10000 + minute*100 + second, both in
                                // UTC. A field outside the DateTime range throws, and the outer
                                // catch then drops the whole batch.
                                position.TransactionTimeUTC = new DateTime(adiPosition.TransactDate / 10000, (adiPosition.TransactDate % 10000) / 100, adiPosition.TransactDate % 100, adiPosition.TransactTime / 10000, (adiPosition.TransactTime % 10000) / 100, adiPosition.TransactTime % 100, DateTimeKind.Utc);
                                // Detail records carry more identity than summaries: user name,
                                // broker name, account name and the two leg symbols are added
                                // here.
                                position.Key = str;
                                position.LoginID = adiPosition.LoginID;
                                position.UserName = adiPosition.UserName;
                                position.BrokerID = adiPosition.BrokerID;
                                position.BrokerName = adiPosition.BrokerName;
                                position.AccountID = adiPosition.Account;
                                position.AccountName = adiPosition.AccountName;
                                position.ShowAccount = showAccount;
                                position.SymbolType = GetSymbolType(adiPosition.SecurityType);
                                position.Symbol = adiPosition.Symbol;
                                // The leg symbols come raw from the record. For multi-leg records
                                // with either one empty, both may be replaced further down by the
                                // product lookup.
                                position.SymbolA = adiPosition.SymbolA;
                                position.SymbolB = adiPosition.SymbolB;
                                // Spread type and its text come straight from item data and are
                                // later passed on to the product-name lookup.
                                position.SpreadType = adiPosition.GetItemData("SpreadType");
                                // Both spread values stay raw strings. They are not converted and
                                // are only used as inputs to GetProductAndProductName.
                                position.SpreadTypeString = adiPosition.GetItemData("SpreadTypeString");

                                position.Exchange = adiPosition.Exchange;
                                position.Security = adiPosition.Security;
                                position.Security2 = adiPosition.Security2;
                                position.Month = adiPosition.Month;
                                position.Month2 = adiPosition.Month2;
                                position.CallPut = adiPosition.CallPut;
                                position.CallPut2 = adiPosition.CallPut2;
                                // Strike text is built exactly as in the summary branch, from the
                                // same typed strike fields.
                                position.StrikeString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.StrikePrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);
                                position.Strike2String = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.StrikePrice2, (int)DigitalFormatIndex.CommonWithSymbolDigit);

                                // IsMultiLegs is stored only on detail records. Summary records
                                // still use mustis for the leg-symbol fill below, but their
                                // IsMultiLegs property is not set here.
                                position.IsMultiLegs = mustis;
                                // The overall side and the two leg sides are each mapped on their
                                // own by GetBSType.
                                position.BSType = this.GetBSType(adiPosition.Side);
                                // Each leg side is mapped on its own, so a spread can report
                                // different BSType values for its legs than for the record as a
                                // whole.
                                position.BSType1 = this.GetBSType(adiPosition.Side1);
                                position.BSType2 = this.GetBSType(adiPosition.Side2);
                                // The buy/sell label is localized text taken from an application
                                // resource. Any side other than B or S gets an empty label.
                                if (position.BSType == BSType.Buy)
                                {
                                    // The label text comes from the application's resource
                                    // dictionaries under the key TradeReport.k30, not from the
                                    // trade API record.
                                    position.BuySell = Application.Current.TryFindResource("TradeReport.k30").ToString();
                                }
                                else if (position.BSType == BSType.Sell)
                                {
                                    // The sell label uses the resource key TradeReport.k31. Its
                                    // only link to the side is the BSType test above.
                                    position.BuySell = Application.Current.TryFindResource("TradeReport.k31").ToString();
                                }
                                else
                                {
                                    // Any BSType other than Buy or Sell gets an empty label.
                                    position.BuySell = "";
                                }

                                // The raw strike values are kept next to their display strings, so
                                // consumers can compare numbers without parsing the text.
                                position.Strike = adiPosition.StrikePrice;
                                position.Strike2 = adiPosition.StrikePrice2;

                                // Closed detail records carry the open date, volumes, amounts,
                                // margins, settlement prices and currency, but no quantities or
                                // averages.
                                if (type == (int)ADITransactionType.ADI_UPD_POSITION_DETAIL_CLSOED)//已平仓持仓点击合约
                                {
                                    // The open date is assigned as it comes from the record,
                                    // without the integer unpacking applied to the transaction
                                    // date above.
                                    position.OpenDateUTC = adiPosition.OpenDate;
                                    // Open and close volumes are cast to int for closed records.
                                    // The summary branch assigns the same two fields without a
                                    // cast.
                                    position.OpenVolume = (int)adiPosition.OpenVolume;
                                    position.CloseVolume = (int)adiPosition.CloseVolume;

                                    // Amounts, commission, margins, settlement prices and frozen
                                    // amounts all use the typed overload of TCoreConvertToDecimal
                                    // with the record's symbol.
                                    position.OpenAmount = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.OpenAmount);
                                    position.CloseAmount = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.CloseAmount);
                                    position.Commission = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.Commission);
                                    position.UsedMargin = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.UsedMargin);
                                    position.PreMargin = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.PreMargin);
                                    position.FrozenMargin = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.FrozenMargin);
                                    position.SettlementPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.SettlementPrice);
                                    position.PrevSettlementPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.PrevSettlementPrice);
                                    position.LongFrozenAmount = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.LongFrozenAmount);
                                    position.ShortFrozenAmount = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.ShortFrozenAmount);
                                    // CurrencyToClient is read as an item string, while Currency
                                    // takes the typed CurrencyToSystem field. These are two
                                    // separate sources, and neither one is derived from the other.
                                    position.CurrencyToClient = adiPosition.GetItemData("CurrencyToClient");
                                    // Currency comes from CurrencyToSystem, while CurrencyToClient
                                    // is read separately from item data.
                                    position.Currency = adiPosition.CurrencyToSystem;

                                    // Display strings for closed amounts and margins are formatted
                                    // from the same typed fields as the decimals above, using the
                                    // MarginIsInteger format index.
                                    position.OpenAmountString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.OpenAmount, (int)DigitalFormatIndex.MarginIsInteger);
                                    position.CloseAmountString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.CloseAmount, (int)DigitalFormatIndex.MarginIsInteger);
                                    position.CommissionString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.Commission, (int)DigitalFormatIndex.MarginIsInteger);
                                    position.UsedMarginString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.UsedMargin, (int)DigitalFormatIndex.MarginIsInteger);
                                    position.PreMarginString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.PreMargin, (int)DigitalFormatIndex.MarginIsInteger);
                                    position.FrozenMarginString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.FrozenMargin, (int)DigitalFormatIndex.MarginIsInteger);
                                    // Settlement prices use display mode -1, the same mode as
                                    // strikes, and not the -3 used for amounts.
                                    position.SettlementPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.SettlementPrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);
                                    // The previous settlement price text uses the same format
                                    // index as the current settlement price.
                                    position.PrevSettlementPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.PrevSettlementPrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);
                                    position.LongFrozenAmountString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.LongFrozenAmount, (int)DigitalFormatIndex.MarginIsInteger);
                                    position.ShortFrozenAmountString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.ShortFrozenAmount, (int)DigitalFormatIndex.MarginIsInteger);
                                    // The hedge flag is kept as the raw item string, with no
                                    // mapping.
                                    position.HedgeFlag = adiPosition.GetItemData("HedgeFlag");//投保标志
                                }
                                else if (type == (int)ADITransactionType.ADI_UPD_POSITION_DETAIL)//持仓点击合约
                                {
                                    // Detail quantity is signed: buy stays positive and any other
                                    // side is negated. For example, 5 on the sell side is stored
                                    // as -5.
                                    position.Quantity = adiPosition.Side == (int)ADISide.BUY ? adiPosition.Quantity : adiPosition.Quantity * -1;
                                    // The typed counters from here down are cast to int one by
                                    // one. A value outside the int range would not keep its size
                                    // through the cast.
                                    position.Covered = (int)adiPosition.Covered;
                                    // These two sums decide further down whether the record is
                                    // split into long and short child rows.
                                    position.SumLongQty = (int)adiPosition.SumLongQty;
                                    position.SumShortQty = (int)adiPosition.SumShortQty;
                                    position.TodayLongQty = (int)adiPosition.TodayLongQty;
                                    position.TodayShortQty = (int)adiPosition.TodayShortQty;
                                    position.YdLongQty = (int)adiPosition.YdLongQty;
                                    position.YdShortQty = (int)adiPosition.YdShortQty;
                                    // Working, frozen and available quantities are kept separately
                                    // for each side on the parent. The child rows then each keep
                                    // only their own side.
                                    position.WorkingLong = (int)adiPosition.WorkingLong;
                                    position.WorkingShort = (int)adiPosition.WorkingShort;
                                    position.TodayBuyQty = adiPosition.TdBuyQty;
                                    position.TodaySellQty = adiPosition.TdSellQty;
                                    position.TodayTotalQty = adiPosition.TdTotalQty;
                                    position.LongFrozen = (int)adiPosition.LongFrozen;
                                    position.ShortFrozen = (int)adiPosition.ShortFrozen;
                                    position.LockExecFrozen = (int)adiPosition.Lock_ExecFrozen;
                                    position.LongAvailable = (int)adiPosition.LongAvailable;
                                    position.ShortAvailable = (int)adiPosition.ShortAvailable;
                                    // Net today, today and yesterday quantities are all long (or
                                    // buy) minus short (or sell). For example, 3 long today and 1
                                    // short today gives TodayQty 2.
                                    position.TodayNetQty = adiPosition.TdBuyQty - adiPosition.TdSellQty;
                                    position.TodayQty = adiPosition.TodayLongQty - adiPosition.TodayShortQty;
                                    // Yesterday's quantity is long minus short. For example, 10
                                    // long and 4 short gives YQty 6.
                                    position.YQty = adiPosition.YdLongQty - adiPosition.YdShortQty;

                                    // Yesterday's original and today's open/close quantities use
                                    // the same TryParse pattern as the summary branch, so both
                                    // layouts fill them the same way.
                                    var yLongQty = 0;
                                    int.TryParse(adiPosition.GetItemData("YdOrgLongQty"), out yLongQty);
                                    position.YdOrgLongQty = yLongQty;
                                    yLongQty = 0;
                                    int.TryParse(adiPosition.GetItemData("YdOrgShortQty"), out yLongQty);
                                    position.YdOrgShortQty = yLongQty;
                                    position.YdOrgQty = position.YdOrgLongQty - position.YdOrgShortQty;

                                    yLongQty = 0;
                                    int.TryParse(adiPosition.GetItemData("TdOpenQty"), out yLongQty);
                                    position.TdOpenQty = yLongQty;

                                    yLongQty = 0;
                                    int.TryParse(adiPosition.GetItemData("TdCloseQty"), out yLongQty);
                                    position.TdCloseQty = yLongQty;


                                    // Average and open prices are cast to long before conversion,
                                    // like the other raw price fields.
                                    position.AveragePrice = TCoreConvertToDecimal(adiPosition.Symbol, (long)adiPosition.AvgPrice, out val);
                                    // The open price is cast to long before conversion, while the
                                    // long and short average prices below go into the converter
                                    // without a cast.
                                    position.OpenPrice = TCoreConvertToDecimal(adiPosition.Symbol, (long)adiPosition.OpenPrice);
                                    position.LongAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.LongAvgPrice);
                                    position.ShortAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.ShortAvgPrice);
                                    // Some prices come from item data strings rather than typed
                                    // fields. These go through the string overload, which uses the
                                    // symbol's own scaling.
                                    position.LongOpenPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("LongOpenPrice"));
                                    // Long/short open prices and today's buy, sell and net
                                    // averages are item strings, so each is converted through the
                                    // string overload with the record's symbol.
                                    position.ShortOpenPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("ShortOpenPrice"));
                                    position.TodayBuyAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("TdBuyAvgPrice"));
                                    position.TodaySellAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("TdSellAvgPrice"));
                                    position.TodayNetAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("TdNetAvgPrice"));

                                    // PositionCost is used again below as the divisor of both
                                    // profit percentages, so it has to be set before those blocks
                                    // run.
                                    position.OpenCost = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.OpenCost);
                                    position.PositionCost = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.PositionCost);

                                    // The long and short floating profits set here are copied into
                                    // the split detail rows further down. They must be filled
                                    // before that split runs.
                                    position.FloatProfitByDate = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("FloatProfitByDate"));
                                    position.FloatProfitByTrade = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("FloatProfitByTrade"));
                                    // The close profits use the typed fields here, while their
                                    // display strings further down are formatted from item data
                                    // under the same names. The number and the text therefore come
                                    // from different sources.
                                    position.CloseProfitByTrade = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.CloseProfitByTrade);
                                    position.CloseProfitByDate = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.CloseProfitByDate);
                                    position.TodayProfit = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("TodayProfit"));
                                    position.TotalProfit = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("TotalProfit"));
                                    position.LongFloatProfitByDate = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("LongFloatProfitByDate"));
                                    position.ShortFloatProfitByDate = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("ShortFloatProfitByDate"));
                                    position.LongFloatProfitByTrade = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("LongFloatProfitByTrade"));
                                    position.ShortFloatProfitByTrade = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("ShortFloatProfitByTrade"));

                                    // The decimal market price uses the symbol-based conversion,
                                    // while MarketPriceString below divides the raw item by
                                    // 1,000,000 on its own. The two can follow different scaling.
                                    position.MarketPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("MarketPrice"));

                                    // TdBuyAvgPrice and TdSellAvgPrice read the same items as
                                    // TodayBuyAvgPrice and TodaySellAvgPrice above, so each pair
                                    // holds the same value.
                                    position.TdBuyAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("TdBuyAvgPrice"));
                                    position.TdSellAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("TdSellAvgPrice"));


                                    // Average and open price text uses display mode -2, while cost
                                    // and profit text uses -3.
                                    position.AveragePriceString = TCoreConvertToDisplay(adiPosition.Symbol, (long)adiPosition.AvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    // Average and open price text uses the AvgPriceShowDigitLength
                                    // format index. Costs and profits below use MarginIsInteger
                                    // instead.
                                    position.OpenPriceString = TCoreConvertToDisplay(adiPosition.Symbol, (long)adiPosition.OpenPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    position.LongAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.LongAvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    position.ShortAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.ShortAvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    position.LongOpenPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("LongOpenPrice"), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    position.ShortOpenPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("ShortOpenPrice"), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    position.TodayBuyAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("TdBuyAvgPrice"), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    position.TodaySellAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("TdSellAvgPrice"), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    position.TodayNetAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("TdNetAvgPrice"), (int)DigitalFormatIndex.AvgPriceShowDigitLength);

                                    // Cost display strings come from the same typed fields as the
                                    // cost decimals.
                                    position.OpenCostString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.OpenCost, (int)DigitalFormatIndex.MarginIsInteger);
                                    position.PositionCostString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.PositionCost, (int)DigitalFormatIndex.MarginIsInteger);

                                    // Floating profit strings are formatted from item data, while
                                    // the child rows later format their profit text from the
                                    // decimals already stored on the parent.
                                    position.FloatProfitByDateString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("FloatProfitByDate"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.FloatProfitByTradeString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("FloatProfitByTrade"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.CloseProfitByTradeString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("CloseProfitByTrade"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.CloseProfitByDateString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("CloseProfitByDate"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TodayProfitString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("TodayProfit"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TotalProfitString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("TotalProfit"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.LongFloatProfitByDateString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("LongFloatProfitByDate"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.ShortFloatProfitByDateString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("ShortFloatProfitByDate"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.LongFloatProfitByTradeString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("LongFloatProfitByTrade"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.ShortFloatProfitByTradeString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("ShortFloatProfitByTrade"), (int)DigitalFormatIndex.MarginIsInteger);

                                    // These strings repeat the TodayBuy and TodaySell average
                                    // price text under the Td property names, from the same items
                                    // and format index.
                                    position.TdBuyAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("TdBuyAvgPrice"), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                                    position.TdSellAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("TdSellAvgPrice"), (int)DigitalFormatIndex.AvgPriceShowDigitLength);

                                    // Profit breakdowns are read with the same keys as in the
                                    // summary branch, so both layouts report them the same way.
                                    position.TdBSPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdBSPnL"));
                                    position.TdBuyPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdBuyPnL"));
                                    position.TdSellPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdSellPnL"));
                                    position.YdOrgPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgPnL"));
                                    position.YdOrgLongPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgLongPnL"));
                                    position.YdOrgShortPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgShortPnL"));
                                    //greeks 汇总相关信息
                                    position.PosDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("PosDelta"));
                                    // Today and yesterday greeks use the same item keys as the
                                    // summary branch.
                                    position.TdPosDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdPosDelta"));
                                    position.YdPosDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgPosDelta"));

                                    position.DDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Delta"));
                                    position.TdDDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Delta"));
                                    position.YdDDelta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Delta"));

                                    position.DGamma = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Gamma"));
                                    position.TdDGamma = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Gamma"));
                                    position.YdDGamma = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Gamma"));

                                    position.DVega = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Vega"));
                                    position.TdDVega = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Vega"));
                                    position.YdDVega = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Vega"));

                                    position.DTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Theta"));
                                    position.DLongTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$LongTheta"));
                                    position.DShortTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$ShortTheta"));
                                    position.TdDTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Theta"));
                                    position.YdDTheta = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Theta"));

                                    position.DRho = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Rho"));
                                    position.TdDRho = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Rho"));
                                    position.YdDRho = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Rho"));

                                    // The higher-order greeks (charm, vanna, vomma, speed, zomma)
                                    // are filled only for open detail records, not for summaries.
                                    position.DCharm = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Charm"));
                                    // Each higher-order greek has only a total value. There is no
                                    // today or yesterday variant.
                                    position.DVanna = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Vanna"));
                                    position.DVomma = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Vomma"));
                                    position.DSpeed = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Speed"));
                                    position.DZomma = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Zomma"));

                                    // Time values are read under the same five keys as the summary
                                    // branch.
                                    position.TimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TimeValue"));
                                    position.LongTimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("LongTimeValue"));
                                    position.ShortTimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("ShortTimeValue"));
                                    position.TdTimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdTimeValue"));
                                    position.YdTimeValue = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgTimeValue"));

                                    position.TheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TheoPnL"));
                                    position.TdBSTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdBSTheoPnL"));
                                    position.TdBuyTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdBuyTheoPnL"));
                                    position.TdSellTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdSellTheoPnL"));
                                    position.YdTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgTheoPnL"));
                                    position.YdLongTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgLongTheoPnL"));
                                    position.YdShortTheoPnL = TCoreConvertToDecimal(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgShortTheoPnL"));

                                    //greeks 汇总相关显示信息
                                    position.PosDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("PosDelta"), (int)DigitalFormatIndex.MarginIsInteger);
                                    // Greek display strings mirror the summary branch, with one
                                    // MarginIsInteger string per decimal read above.
                                    position.TdPosDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdPosDelta"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdPosDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgPosDelta"), (int)DigitalFormatIndex.MarginIsInteger);

                                    position.DDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Delta"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdDDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Delta"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdDDeltaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Delta"), (int)DigitalFormatIndex.MarginIsInteger);

                                    position.DGammaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Gamma"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdDGammaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Gamma"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdDGammaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Gamma"), (int)DigitalFormatIndex.MarginIsInteger);

                                    position.DVegaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Vega"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdDVegaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Vega"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdDVegaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Vega"), (int)DigitalFormatIndex.MarginIsInteger);

                                    position.DThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Theta"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.DLongThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$LongTheta"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.DShortThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$ShortTheta"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdDThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Theta"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdDThetaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Theta"), (int)DigitalFormatIndex.MarginIsInteger);

                                    position.DRhoString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Rho"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdDRhoString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("Td$Rho"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdDRhoString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrg$Rho"), (int)DigitalFormatIndex.MarginIsInteger);

                                    position.TimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("TimeValue"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.LongTimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("LongTimeValue"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.ShortTimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("ShortTimeValue"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdTimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdTimeValue"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdTimeValueString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgTimeValue"), (int)DigitalFormatIndex.MarginIsInteger);

                                    position.TheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("TheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdBSTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdBSTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdBuyTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdBuyTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.TdSellTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("TdSellTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdLongTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgLongTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.YdShortTheoPnLString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("YdOrgShortTheoPnL"), (int)DigitalFormatIndex.MarginIsInteger);

                                    // The higher-order greek strings exist only for open detail
                                    // records, in step with their decimals.
                                    position.DCharmString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Charm"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.DVannaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Vanna"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.DVommaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Vomma"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.DSpeedString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Speed"), (int)DigitalFormatIndex.MarginIsInteger);
                                    position.DZommaString = TCoreConvertToDisplay(adiPosition.Symbol,
                                        adiPosition.GetItemData("$Zomma"), (int)DigitalFormatIndex.MarginIsInteger);

                                    // Market price arrives as a scaled integer string. An empty
                                    // string or long.MinValue shows "-".
                                    var strMarketPrice = adiPosition.GetItemData("MarketPrice");
                                    // A missing item and an empty item give the same "-" text.
                                    if (string.IsNullOrEmpty(strMarketPrice))
                                    {
                                        position.MarketPriceString = "-";
                                    }
                                    else
                                    {
                                        // A value that does not parse as a 64-bit integer throws
                                        // here, and the outer catch then drops the whole batch.
                                        long marketPrice = (long)System.Convert.ToInt64(strMarketPrice);
                                        // long.MinValue is tested as a sentinel before any
                                        // division, so it never reaches the number formatting.
                                        if (marketPrice == long.MinValue)
                                        {
                                            position.MarketPriceString = "-";
                                        }
                                        else
                                        {
                                            // The raw value is divided by 1,000,000. For example,
                                            // 12345000000 shows as "12,345" in integer margin mode
                                            // and as "12,345.00" otherwise.
                                            if (_gobalSetting.MarginIsIntegerType ==
                                                MarginIsIntegerTypeEnum.Integer)
                                                position.MarketPriceString = ((decimal)marketPrice / 1000000).ToString("N" + 0);
                                            else
                                                position.MarketPriceString = ((decimal)marketPrice / 1000000).ToString("N" + 2);

                                        }

                                    }

                                    // The percent is shown only when both profit and position cost
                                    // are non-zero. The cost check avoids a decimal divide by
                                    // zero.
                                    if (position.FloatProfitByDate == 0)
                                    {
                                        // A zero floating profit shows "-" even when the cost is
                                        // non-zero. For example, profit 0 with cost 5000 shows "-"
                                        // rather than "0.00%".
                                        position.FloatProfitByDatePercentString = "-";
                                    }
                                    else
                                    {
                                        // Checked only after a non-zero profit, this guard keeps
                                        // the division below from running with a zero divisor.
                                        if (position.PositionCost == 0)
                                            position.FloatProfitByDatePercentString = "-";
                                        else
                                        {
                                            // The percent is profit over the absolute cost, so a
                                            // short position's negative cost does not flip the
                                            // sign. For example, 250 / |-5000| * 100 gives
                                            // "5.00%".
                                            position.FloatProfitByDatePercentString = ((position.FloatProfitByDate) / Math.Abs(position.PositionCost) * 100).ToString("#0.00") + "%";
                                        }

                                    }

                                    // The trade-based percent follows the same two-step test as
                                    // the date-based one, with profit first and then cost.
                                    if (position.FloatProfitByTrade == 0)
                                    {
                                        position.FloatProfitByTradePercentString = "-";
                                    }
                                    else
                                    {
                                        // The same PositionCost serves as the divisor for both
                                        // percentages.
                                        if (position.PositionCost == 0)
                                            position.FloatProfitByTradePercentString = "-";
                                        else
                                        {
                                            // The trade-based percent uses the same rule and the
                                            // same absolute cost. For example, -100 / |4000| * 100
                                            // gives "-2.50%".
                                            position.FloatProfitByTradePercentString = ((position.FloatProfitByTrade) / Math.Abs(position.PositionCost) * 100).ToString("#0.00") + "%";
                                        }

                                    }


                                }
                            }


                            //套利期权组合合约：SymbolA/B为空时从Product取
                            if (position != null && mustis)
                            {
                                // For multi-leg records, an empty SymbolA or SymbolB is filled
                                // from the product lookup. The ref arguments return the values
                                // found.
                                string symbolA = position.SymbolA;
                                // The leg symbols are copied into locals because GetSymbolAB takes
                                // them by ref. They are written back only when the lookup ran.
                                string symbolB = position.SymbolB;

                                // The lookup runs when either leg is empty. Both legs are then
                                // overwritten with whatever GetSymbolAB leaves in the locals,
                                // including one that was already filled.
                                if (String.IsNullOrEmpty(symbolA) || String.IsNullOrEmpty(symbolB))
                                {
                                    // The full symbol is the only lookup input. The current leg
                                    // values go in by ref and come back possibly changed.
                                    GetSymbolAB(position.Symbol, ref symbolA, ref symbolB);
                                    position.SymbolA = symbolA;
                                    position.SymbolB = symbolB;
                                }


                            }


                            //产品名称
                            string productname = "";
                            // showname receives the lookup's second output and is not stored on
                            // the record. Only productname is kept.
                            String showname = "";
                            // Only the product name is kept from this lookup, and it becomes the
                            // record's ProductShowName.
                            GetProductAndProductName(position.Symbol, position.SymbolA, position.SymbolB, position.SpreadType, position.SpreadTypeString, ref showname, ref productname);
                            // Runs for every layout, including records that are later skipped for
                            // missing identity fields.
                            position.ProductShowName = productname;
                            // A position held on both sides gets two child rows in DetailData:
                            // first is the long side (BSType.Buy) and second is the short side
                            // (BSType.Sell). A summary record never gets here, because its sums were
                            // zeroed above.
                            if (position.SumLongQty > 0 && position.SumShortQty > 0)
                            {
                                // Each child row gets its own identity fields, copied from the API
                                // record instead of from the parent.
                                Position first = new Position();
                                first.Key = str;
                                first.LoginID = adiPosition.LoginID;
                                first.UserName = adiPosition.UserName;
                                first.BrokerID = adiPosition.BrokerID;
                                first.BrokerName = adiPosition.BrokerName;
                                first.AccountID = adiPosition.Account;
                                first.AccountName = adiPosition.AccountName;
                                first.ShowAccount = showAccount;

                                // The child rows unpack the transaction time the same way as the
                                // parent, so a bad date throws here too.
                                first.TransactionTimeUTC = new DateTime(adiPosition.TransactDate / 10000, (adiPosition.TransactDate % 10000) / 100, adiPosition.TransactDate % 100, adiPosition.TransactTime / 10000, (adiPosition.TransactTime % 10000) / 100, adiPosition.TransactTime % 100, DateTimeKind.Utc);
                                // Child rows repeat the parent's symbol type mapping. They get no
                                // product name, spread type, underlying or update type, because
                                // none of these are set on them.
                                first.SymbolType = GetSymbolType(adiPosition.SecurityType);
                                first.Symbol = adiPosition.Symbol;
                                // The child rows take the raw leg symbols from the API record, not
                                // the values that GetSymbolAB may have filled in on the parent.
                                first.SymbolA = adiPosition.SymbolA;
                                first.SymbolB = adiPosition.SymbolB;
                                first.IsMultiLegs = mustis;

                                first.Exchange = adiPosition.Exchange;
                                first.Security = adiPosition.Security;
                                first.Security2 = adiPosition.Security2;
                                first.Month = adiPosition.Month;
                                first.Month2 = adiPosition.Month2;
                                first.CallPut = adiPosition.CallPut;
                                first.CallPut2 = adiPosition.CallPut2;
                                // Raw strikes are copied, but no strike display text is set on the
                                // child rows.
                                first.Strike = adiPosition.StrikePrice;
                                first.Strike2 = adiPosition.StrikePrice2;

                                // The long row is fixed to Buy whatever the record's own Side
                                // says.
                                first.BSType = BSType.Buy;

                                // Closed detail children get only the open date, because no
                                // quantities are read for that type.
                                if (type == (int)ADITransactionType.ADI_UPD_POSITION_DETAIL_CLSOED/*已平仓持仓没有这些数据*/)
                                {
                                    // A closed child row gets only its identity, its side and the
                                    // open date.
                                    first.OpenDateUTC = adiPosition.OpenDate;
                                }
                                else if (type == (int)ADITransactionType.ADI_UPD_POSITION_DETAIL/*持仓点击合约*/)
                                {
                                    // The long row's Quantity is the positive long total. Every
                                    // short-only field is zeroed so that the row shows one side
                                    // only.
                                    first.Quantity = (int)adiPosition.SumLongQty;
                                    // Covered belongs only to the short row, so the long row sets
                                    // it to zero.
                                    first.Covered = 0;
                                    // For example, a parent with 7 long and 3 short gives a long
                                    // row with SumLongQty 7 and SumShortQty 0, and a short row
                                    // with 0 and 3.
                                    first.SumLongQty = (int)adiPosition.SumLongQty;
                                    first.SumShortQty = 0;
                                    first.TodayLongQty = (int)adiPosition.TodayLongQty;
                                    first.TodayShortQty = 0;
                                    // The long row's YQty is yesterday's long quantity alone. For
                                    // example, 6 long and 2 short yesterday gives the parent 4,
                                    // the long row 6 and the short row 2.
                                    first.YQty = (int)adiPosition.YdLongQty;
                                    first.YdLongQty = (int)adiPosition.YdLongQty;
                                    first.YdShortQty = 0;
                                    first.WorkingLong = (int)adiPosition.WorkingLong;
                                    first.WorkingShort = 0;
                                    // Today's buys count toward the long row and today's sells
                                    // toward the short row. The opposite field is zero on each
                                    // row.
                                    first.TodayBuyQty = adiPosition.TdBuyQty;
                                    first.TodaySellQty = 0;
                                    first.LongFrozen = (int)adiPosition.LongFrozen;
                                    first.ShortFrozen = 0;
                                    first.LongAvailable = (int)adiPosition.LongAvailable;
                                    first.ShortAvailable = 0;

                                    // The long row uses the long average price as its average
                                    // price.
                                    first.AveragePrice = TCoreConvertToDecimal(adiPosition.Symbol, (long)adiPosition.LongAvgPrice);
                                    // The long average price is cast to long here, unlike the
                                    // uncast LongAvgPrice conversion on the parent.
                                    first.AveragePriceString = TCoreConvertToDisplay(adiPosition.Symbol, (long)adiPosition.LongAvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength);

                                    // Floating profits are taken from the parent's long fields,
                                    // which were set in the detail branch above.
                                    first.FloatProfitByDate = position.LongFloatProfitByDate;
                                    // These copies read the parent's properties, so they depend on
                                    // the open detail branch having filled the long floating
                                    // profits for this same record.
                                    first.FloatProfitByTrade = position.LongFloatProfitByTrade;
                                    // The child's profit text is formatted from the stored decimal
                                    // with the MarginIsInteger format index, not reread from item
                                    // data.
                                    first.FloatProfitByDateString = TCoreConvertToDisplay(adiPosition.Symbol, position.LongFloatProfitByDate, (int)DigitalFormatIndex.MarginIsInteger);
                                    first.FloatProfitByTradeString = TCoreConvertToDisplay(adiPosition.Symbol, position.LongFloatProfitByTrade, (int)DigitalFormatIndex.MarginIsInteger);

                                }


                                // The short row is built the same way as the long row. Only
                                // side-specific fields and the fixed Sell side differ.
                                Position second = new Position();
                                second.Key = str;
                                second.LoginID = adiPosition.LoginID;
                                second.UserName = adiPosition.UserName;
                                second.BrokerID = adiPosition.BrokerID;
                                second.BrokerName = adiPosition.BrokerName;
                                second.AccountID = adiPosition.Account;
                                second.AccountName = adiPosition.AccountName;
                                second.ShowAccount = showAccount;
                                // The timestamp is unpacked a third time for this record. For
                                // example, a TransactTime of 93015 gives 09:30:15.
                                second.TransactionTimeUTC = new DateTime(adiPosition.TransactDate / 10000, (adiPosition.TransactDate % 10000) / 100, adiPosition.TransactDate % 100, adiPosition.TransactTime / 10000, (adiPosition.TransactTime % 10000) / 100, adiPosition.TransactTime % 100, DateTimeKind.Utc);
                                second.SymbolType = GetSymbolType(adiPosition.SecurityType);
                                second.Symbol = adiPosition.Symbol;
                                second.SymbolA = adiPosition.SymbolA;
                                second.SymbolB = adiPosition.SymbolB;
                                second.IsMultiLegs = mustis;
                                second.Exchange = adiPosition.Exchange;
                                second.Security = adiPosition.Security;
                                second.Security2 = adiPosition.Security2;
                                second.Month = adiPosition.Month;
                                second.Month2 = adiPosition.Month2;
                                second.CallPut = adiPosition.CallPut;
                                second.CallPut2 = adiPosition.CallPut2;
                                second.Strike = adiPosition.StrikePrice;
                                second.Strike2 = adiPosition.StrikePrice2;
                                // The short row is fixed to Sell whatever the record's own Side
                                // says.
                                second.BSType = BSType.Sell;

                                if (type == (int)ADITransactionType.ADI_UPD_POSITION_DETAIL_CLSOED/*已平仓持仓没有这些数据*/)
                                {
                                    // As with the long row, a closed short row gets only the open
                                    // date beyond its shared fields.
                                    second.OpenDateUTC = adiPosition.OpenDate;
                                }
                                else if (type == (int)ADITransactionType.ADI_UPD_POSITION_DETAIL/*持仓点击合约*/)
                                {
                                    // The short row's Quantity is the short total stored as a
                                    // positive number, unlike the signed Quantity on the parent.
                                    second.Quantity = (int)adiPosition.SumShortQty;
                                    // Covered is copied in full onto the short row, while the long
                                    // row gets zero.
                                    second.Covered = (int)adiPosition.Covered;
                                    second.SumLongQty = 0;
                                    second.SumShortQty = (int)adiPosition.SumShortQty;
                                    second.TodayLongQty = 0;
                                    second.TodayShortQty = (int)adiPosition.TodayShortQty;
                                    // The short row's YQty is yesterday's short quantity as a
                                    // positive count.
                                    second.YQty = (int)adiPosition.YdShortQty;
                                    second.YdLongQty = 0;
                                    second.YdShortQty = (int)adiPosition.YdShortQty;
                                    second.WorkingLong = 0;
                                    second.WorkingShort = (int)adiPosition.WorkingShort;
                                    second.TodayBuyQty = 0;
                                    // Today's sells count toward the short row. Its TodayBuyQty is
                                    // zero.
                                    second.TodaySellQty = adiPosition.TdSellQty;
                                    second.LongFrozen = 0;
                                    second.ShortFrozen = (int)adiPosition.ShortFrozen;
                                    second.LongAvailable = 0;
                                    second.ShortAvailable = (int)adiPosition.ShortAvailable;

                                    // The short row uses the short average price as its average
                                    // price.
                                    second.AveragePrice = TCoreConvertToDecimal(adiPosition.Symbol, (long)adiPosition.ShortAvgPrice);
                                    // The short average price goes through the same long cast and
                                    // format index as the long row's average.
                                    second.AveragePriceString = TCoreConvertToDisplay(adiPosition.Symbol, (long)adiPosition.ShortAvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength);

                                    // Floating profits are taken from the parent's short fields.
                                    second.FloatProfitByDate = position.ShortFloatProfitByDate;
                                    // These copies depend on the parent's short floating profits
                                    // having been filled in the open detail branch.
                                    second.FloatProfitByTrade = position.ShortFloatProfitByTrade;

                                    // The short row's profit text is formatted from the parent's
                                    // short decimals, using the same format index as the long row.
                                    second.FloatProfitByDateString = TCoreConvertToDisplay(adiPosition.Symbol, position.ShortFloatProfitByDate, (int)DigitalFormatIndex.MarginIsInteger);
                                    second.FloatProfitByTradeString = TCoreConvertToDisplay(adiPosition.Symbol, position.ShortFloatProfitByTrade, (int)DigitalFormatIndex.MarginIsInteger);
                                }
                                // The children are attached to the parent. Only the parent is
                                // queued, and the children travel inside it.
                                position.DetailData.Add(first);
                                // The long row is added first and the short row second, so
                                // consumers can rely on that order.
                                position.DetailData.Add(second);
                            }

                            // A record with no exchange, broker or account is logged and skipped
                            // after it has been fully built. It is never queued, and no underlying
                            // is set for it.
                            if (String.IsNullOrEmpty(position.Exchange) ||
                                String.IsNullOrEmpty(position.BrokerID) || String.IsNullOrEmpty(position.AccountID))
                            {
                                // The warning names the record key and the three raw identity
                                // values, so the log shows which field was empty.
                                _logManager.Warn($"[{this._shortID}] TCoreOrderService OnPositionUpdate[{str}] adiMargin Data Unsatisfied, Skipped, Exchange[{adiPosition.Exchange}], BrokerID[{adiPosition.BrokerID}], AccountID[{adiPosition.Account}]");
                                // Skipping happens after all conversions, so a record built from
                                // an empty identity still runs every helper before it is dropped.
                                continue;
                            }

                            // Symbols containing ".F2." or ".O2." get no underlying assigned.
                            if (!position.Symbol.Contains(".F2.") && !position.Symbol.Contains(".O2."))
                            {
                                // GetInfo is asked with the full symbol. Only its Underlying value
                                // is used here.
                                String underlying = this.GetInfo(position.Symbol).Underlying;
                                // If the info lookup gives no underlying, symbols starting with
                                // "TC.S." or "TC.F." use themselves as the underlying. Any other
                                // symbol keeps the empty value.
                                if (Utility.IsNullOrEmpty(underlying))
                                {
                                    // The prefix tests are case-sensitive and need the trailing
                                    // dot. For example, "TC.S.X" matches and "TC.SX" does not.
                                    if (position.Symbol.StartsWith("TC.S.") ||
                                        position.Symbol.StartsWith("TC.F."))
                                    {
                                        // The symbol becomes its own underlying only when the info
                                        // lookup returned nothing usable.
                                        underlying = position.Symbol;
                                    }
                                }
                                // The underlying is set only in this branch. Symbols containing
                                // ".F2." or ".O2." keep whatever Underlying the new Position held.
                                position.Underlying = underlying;
                            }

                            // Only records that passed the identity check get here. These are the
                            // only ones fed as commands, together with any child rows attached to
                            // them.
                            receivedPositions.Add(position);
                        }
                    }


                    // Commands are queued in the order read, keyed by each record's channel key.
                    // Only the final record is flagged isLast, which signals that the batch is
                    // complete.
                    for (int i = 0; i < receivedPositions.Count; ++i)
                    {
                        // For example, with three queued records the flags are false, false, true.
                        // If the last record read was skipped, the flag falls on the last one
                        // queued. If every record was skipped, no command is fed and none is
                        // flagged.
                        Position receive = receivedPositions[i];
                        // 7.Update In WorkerSets
                        this._orderWorkSet.Feed(new PositionCommandWorkSetContext()
                        {
                            Key = receive.ToChannelKey(),
                            Value = new AddAccountPositionCommand()
                            {
                                Position = receive,
                                isLast = i == receivedPositions.Count - 1 // 最后一个持仓时发送持仓批次处理完成的event
                            }
                        });
                    }

                    // The list is cleared after every record has been handed to the work set.
                    receivedPositions.Clear();


                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the service's short id. Whatever was read before
                // the failure is not queued.
                _logManager.Error($"[{this._shortID}] TCoreOrderService OnPositionUpdate exception {ex.ToString()}");
            }
        }
    }
}
