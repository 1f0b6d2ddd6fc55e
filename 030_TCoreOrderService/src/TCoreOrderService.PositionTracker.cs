/*
 * Turns position-tracker reports into per-underlying greek and PnL summaries and publishes each
 * one on the event platform. It also removes stored positions for an account under a writer lock
 * and reacts to trade API command messages by logging, tracking connection state and subscribing
 * to topics on connect. It merges incoming account lists into _singleExchangeAccounts and a nested
 * broker/account/exchange/symbol-type map. A background loop turns the bFireAccountUpdate flag
 * into one OnAccountUpdate call and a position query. _positions and _grpacctpositions are changed
 * only while _PositionLock is held for writing, and FireAccountUpdate clears the flag it waits on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Interfaces.Infrastructure;

namespace TCoreOrderService
{
    #region class TCoreOrderService
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region 持倉回報與部位處理

        /// <summary>
        /// Uses the same account.ToString() form that UpdateTradingAccount uses to key
        /// _singleExchangeAccounts, so a key from here can look up an entry in that dictionary. A
        /// null account throws NullReferenceException.
        /// </summary>
        public string GetAccountKey(TradingAccount account)
        {
            return account.ToString();
        }

        /// <summary>
        /// Reads every value it needs straight from the tracker during the call and stores nothing
        /// in the service. Each published tuple therefore holds a fresh summary object that no
        /// later call changes.
        /// </summary>
        public void SendPositionTracker(adiPositionTracker postrk)
        {
            // Each ';'-separated item key yields one published summary; an item of the form
            // "org:underlying" is split after all its sub-keys are read. An empty key string still
            // yields one item with an empty name, so one summary is always published per call.
            string[] allItemKeys = postrk.GetItemKeys().Split(';');
            // Publishing happens inside this loop, once per item, so subscribers get items one at
            // a time in the order of the tracker's item key string rather than as one batch.
            foreach (var item in allItemKeys)
            {
                // A new summary is built for each item, so sub-key entries from one item never
                // appear in another item's summary.
                UnderlyingSumPosGreeks underlyingsign = new UnderlyingSumPosGreeks();
                // Each sub-key gets its own SumPosGreeks entry in dctSummmary. Add throws on a
                // repeated sub-key within one item, so the tracker's sub-key list must hold no
                // duplicates.
                foreach (var subKey in postrk.GetSubKeys(item).Split(';'))
                {
                    SumPosGreeks sumpos = new SumPosGreeks();
                    underlyingsign.dctSummmary.Add(subKey, sumpos);
                    // Field names passed to GetSubItemValue must match the tracker's names
                    // exactly, including the "$" and the "Td"/"Yd" prefixes. A name the tracker
                    // does not know follows whatever that call returns for it, which here is
                    // expected to be the long.MinValue sentinel.
                    long deltaValue = postrk.GetSubItemValue(item, subKey, "$Delta");
                    // long.MinValue marks a field with no value. It becomes a numeric zero and an
                    // empty display string, so the view can tell "no value" from a real zero.
                    if (deltaValue == long.MinValue)
                    {
                        sumpos.D_Delta = 0;
                        sumpos.D_DeltaString = "";
                    }
                    else
                    {
                        // The tracker sends fixed-point values scaled by 10^10, so 25000000000000
                        // becomes 2500 and displays as "2,500". Decimal division keeps the
                        // fraction, and "N0" rounds only the display string.
                        sumpos.D_Delta = (decimal)deltaValue / 10000000000;
                        // Traced example: a raw value of -7500000000 becomes -0.75 in D_Delta, and
                        // "N0" formatting rounds it away from zero to "-1". The group separator in
                        // the string follows the current thread culture, so the same value can
                        // display differently on another machine.
                        sumpos.D_DeltaString = sumpos.D_Delta.ToString("N0");
                    }

                    // The "Td$" field fills the D_Td* properties and the "Yd$" field fills the
                    // D_YdOrg* properties. Each greek is read as a total, today and yesterday
                    // triple of identical blocks, so adding a greek means copying all three blocks
                    // with matching names.
                    long tdDeltaValue = postrk.GetSubItemValue(item, subKey, "Td$Delta");
                    if (tdDeltaValue == long.MinValue)
                    {
                        sumpos.D_TdDelta = 0;
                        sumpos.D_TdDeltaString = "";
                    }
                    else
                    {
                        sumpos.D_TdDelta = (decimal)tdDeltaValue / 10000000000;
                        sumpos.D_TdDeltaString = sumpos.D_TdDelta.ToString("N0");
                    }

                    long ydDeltaValue = postrk.GetSubItemValue(item, subKey, "Yd$Delta");
                    if (ydDeltaValue == long.MinValue)
                    {
                        sumpos.D_YdOrgDelta = 0;
                        sumpos.D_YdOrgDeltaString = "";
                    }
                    else
                    {
                        sumpos.D_YdOrgDelta = (decimal)ydDeltaValue / 10000000000;
                        sumpos.D_YdOrgDeltaString = sumpos.D_YdOrgDelta.ToString("N0");
                    }

                    // Gamma, theta, vega and rho repeat the delta pattern exactly: total, "Td$"
                    // and "Yd$" reads, each with the same sentinel check and 10^10 divisor.
                    long gammaValue = postrk.GetSubItemValue(item, subKey, "$Gamma");
                    if (gammaValue == long.MinValue)
                    {
                        sumpos.D_Gamma = 0;
                        sumpos.D_GammaString = "";
                    }
                    else
                    {
                        sumpos.D_Gamma = (decimal)gammaValue / 10000000000;
                        sumpos.D_GammaString = sumpos.D_Gamma.ToString("N0");
                    }

                    long tdGammaValue = postrk.GetSubItemValue(item, subKey, "Td$Gamma");
                    if (tdGammaValue == long.MinValue)
                    {
                        sumpos.D_TdGamma = 0;
                        sumpos.D_TdGammaString = "";
                    }
                    else
                    {
                        sumpos.D_TdGamma = (decimal)tdGammaValue / 10000000000;
                        sumpos.D_TdGammaString = sumpos.D_TdGamma.ToString("N0");
                    }

                    long ydGammaValue = postrk.GetSubItemValue(item, subKey, "Yd$Gamma");
                    if (ydGammaValue == long.MinValue)
                    {
                        sumpos.D_YdOrgGamma = 0;
                        sumpos.D_YdOrgGammaString = "";
                    }
                    else
                    {
                        sumpos.D_YdOrgGamma = (decimal)ydGammaValue / 10000000000;
                        sumpos.D_YdOrgGammaString = sumpos.D_YdOrgGamma.ToString("N0");
                    }

                    long thetaValue = postrk.GetSubItemValue(item, subKey, "$Theta");
                    if (thetaValue == long.MinValue)
                    {
                        sumpos.D_Theta = 0;
                        sumpos.D_ThetaString = "";
                    }
                    else
                    {
                        sumpos.D_Theta = (decimal)thetaValue / 10000000000;
                        sumpos.D_ThetaString = sumpos.D_Theta.ToString("N0");
                    }

                    long tdThetaValue = postrk.GetSubItemValue(item, subKey, "Td$Theta");
                    if (tdThetaValue == long.MinValue)
                    {
                        sumpos.D_TdTheta = 0;
                        sumpos.D_TdThetaString = "";
                    }
                    else
                    {
                        sumpos.D_TdTheta = (decimal)tdThetaValue / 10000000000;
                        sumpos.D_TdThetaString = sumpos.D_TdTheta.ToString("N0");
                    }

                    long ydThetaValue = postrk.GetSubItemValue(item, subKey, "Yd$Theta");
                    if (ydThetaValue == long.MinValue)
                    {
                        sumpos.D_YdOrgTheta = 0;
                        sumpos.D_YdOrgThetaString = "";
                    }
                    else
                    {
                        sumpos.D_YdOrgTheta = (decimal)ydThetaValue / 10000000000;
                        sumpos.D_YdOrgThetaString = sumpos.D_YdOrgTheta.ToString("N0");
                    }

                    long vegaValue = postrk.GetSubItemValue(item, subKey, "$Vega");
                    if (vegaValue == long.MinValue)
                    {
                        sumpos.D_Vega = 0;
                        sumpos.D_VegaString = "";
                    }
                    else
                    {
                        sumpos.D_Vega = (decimal)vegaValue / 10000000000;
                        sumpos.D_VegaString = sumpos.D_Vega.ToString("N0");
                    }

                    long tdVegaValue = postrk.GetSubItemValue(item, subKey, "Td$Vega");
                    if (tdVegaValue == long.MinValue)
                    {
                        sumpos.D_TdVega = 0;
                        sumpos.D_TdVegaString = "";
                    }
                    else
                    {
                        sumpos.D_TdVega = (decimal)tdVegaValue / 10000000000;
                        sumpos.D_TdVegaString = sumpos.D_TdVega.ToString("N0");
                    }

                    long ydVegaValue = postrk.GetSubItemValue(item, subKey, "Yd$Vega");
                    if (ydVegaValue == long.MinValue)
                    {
                        sumpos.D_YdOrgVega = 0;
                        sumpos.D_YdOrgVegaString = "";
                    }
                    else
                    {
                        sumpos.D_YdOrgVega = (decimal)ydVegaValue / 10000000000;
                        sumpos.D_YdOrgVegaString = sumpos.D_YdOrgVega.ToString("N0");
                    }

                    // Rho is the last greek read with a yesterday ("Yd$") value. The greeks after
                    // it have only total and today fields.
                    long rhoValue = postrk.GetSubItemValue(item, subKey, "$Rho");
                    if (rhoValue == long.MinValue)
                    {
                        sumpos.D_Rho = 0;
                        sumpos.D_RhoString = "";
                    }
                    else
                    {
                        sumpos.D_Rho = (decimal)rhoValue / 10000000000;
                        sumpos.D_RhoString = sumpos.D_Rho.ToString("N0");
                    }

                    long tdRhoValue = postrk.GetSubItemValue(item, subKey, "Td$Rho");
                    if (tdRhoValue == long.MinValue)
                    {
                        sumpos.D_TdRho = 0;
                        sumpos.D_TdRhoString = "";
                    }
                    else
                    {
                        sumpos.D_TdRho = (decimal)tdRhoValue / 10000000000;
                        sumpos.D_TdRhoString = sumpos.D_TdRho.ToString("N0");
                    }

                    long ydRhoValue = postrk.GetSubItemValue(item, subKey, "Yd$Rho");
                    if (ydRhoValue == long.MinValue)
                    {
                        sumpos.D_YdOrgRho = 0;
                        sumpos.D_YdOrgRhoString = "";
                    }
                    else
                    {
                        sumpos.D_YdOrgRho = (decimal)ydRhoValue / 10000000000;
                        sumpos.D_YdOrgRhoString = sumpos.D_YdOrgRho.ToString("N0");
                    }

                    // For charm, vanna, vomma, speed and zomma only the "$" and "Td$" fields are
                    // read. No "Yd$" field is requested for any of them.
                    long charmValue = postrk.GetSubItemValue(item, subKey, "$Charm");
                    if (charmValue == long.MinValue)
                    {
                        sumpos.D_Charm = 0;
                        sumpos.D_CharmString = "";
                    }
                    else
                    {
                        sumpos.D_Charm = (decimal)charmValue / 10000000000;
                        sumpos.D_CharmString = sumpos.D_Charm.ToString("N0");
                    }

                    long tdCharmValue = postrk.GetSubItemValue(item, subKey, "Td$Charm");
                    if (tdCharmValue == long.MinValue)
                    {
                        sumpos.D_TdCharm = 0;
                        sumpos.D_TdCharmString = "";
                    }
                    else
                    {
                        sumpos.D_TdCharm = (decimal)tdCharmValue / 10000000000;
                        sumpos.D_TdCharmString = sumpos.D_TdCharm.ToString("N0");
                    }

                    long vannaValue = postrk.GetSubItemValue(item, subKey, "$Vanna");
                    if (vannaValue == long.MinValue)
                    {
                        sumpos.D_Vanna = 0;
                        sumpos.D_VannaString = "";
                    }
                    else
                    {
                        sumpos.D_Vanna = (decimal)vannaValue / 10000000000;
                        sumpos.D_VannaString = sumpos.D_Vanna.ToString("N0");
                    }

                    long tdVannaValue = postrk.GetSubItemValue(item, subKey, "Td$Vanna");
                    if (tdVannaValue == long.MinValue)
                    {
                        sumpos.D_TdVanna = 0;
                        sumpos.D_TdVannaString = "";
                    }
                    else
                    {
                        sumpos.D_TdVanna = (decimal)tdVannaValue / 10000000000;
                        sumpos.D_TdVannaString = sumpos.D_TdVanna.ToString("N0");
                    }

                    long vommaValue = postrk.GetSubItemValue(item, subKey, "$Vomma");
                    if (vommaValue == long.MinValue)
                    {
                        sumpos.D_Vomma = 0;
                        sumpos.D_VommaString = "";
                    }
                    else
                    {
                        sumpos.D_Vomma = (decimal)vommaValue / 10000000000;
                        sumpos.D_VommaString = sumpos.D_Vomma.ToString("N0");
                    }

                    long tdVommaValue = postrk.GetSubItemValue(item, subKey, "Td$Vomma");
                    if (tdVommaValue == long.MinValue)
                    {
                        sumpos.D_TdVomma = 0;
                        sumpos.D_TdVommaString = "";
                    }
                    else
                    {
                        sumpos.D_TdVomma = (decimal)tdVommaValue / 10000000000;
                        sumpos.D_TdVommaString = sumpos.D_TdVomma.ToString("N0");
                    }

                    long speedValue = postrk.GetSubItemValue(item, subKey, "$Speed");
                    if (speedValue == long.MinValue)
                    {
                        sumpos.D_Speed = 0;
                        sumpos.D_SpeedString = "";
                    }
                    else
                    {
                        sumpos.D_Speed = (decimal)speedValue / 10000000000;
                        sumpos.D_SpeedString = sumpos.D_Speed.ToString("N0");
                    }

                    long tdSpeedValue = postrk.GetSubItemValue(item, subKey, "Td$Speed");
                    if (tdSpeedValue == long.MinValue)
                    {
                        sumpos.D_TdSpeed = 0;
                        sumpos.D_TdSpeedString = "";
                    }
                    else
                    {
                        sumpos.D_TdSpeed = (decimal)tdSpeedValue / 10000000000;
                        sumpos.D_TdSpeedString = sumpos.D_TdSpeed.ToString("N0");
                    }

                    long zommaValue = postrk.GetSubItemValue(item, subKey, "$Zomma");
                    if (zommaValue == long.MinValue)
                    {
                        sumpos.D_Zomma = 0;
                        sumpos.D_ZommaString = "";
                    }
                    else
                    {
                        sumpos.D_Zomma = (decimal)zommaValue / 10000000000;
                        sumpos.D_ZommaString = sumpos.D_Zomma.ToString("N0");
                    }

                    long tdZommaValue = postrk.GetSubItemValue(item, subKey, "Td$Zomma");
                    if (tdZommaValue == long.MinValue)
                    {
                        sumpos.D_TdZomma = 0;
                        sumpos.D_TdZommaString = "";
                    }
                    else
                    {
                        sumpos.D_TdZomma = (decimal)tdZommaValue / 10000000000;
                        sumpos.D_TdZommaString = sumpos.D_TdZomma.ToString("N0");
                    }

                    // Time value, PnL and the other money fields below use the same long.MinValue
                    // sentinel and the same 10^10 scale as the greeks above.
                    long totalTimeValueValue = postrk.GetSubItemValue(item, subKey, "TimeValue");
                    if (totalTimeValueValue == long.MinValue)
                    {
                        sumpos.TotalTimeValue = 0;
                        sumpos.TotalTimeValueString = "";
                    }
                    else
                    {
                        sumpos.TotalTimeValue = (decimal)totalTimeValueValue / 10000000000;
                        sumpos.TotalTimeValueString = sumpos.TotalTimeValue.ToString("N0");
                    }

                    // Money fields carry no "$" in their names. The prefixes attach directly, as
                    // in "TdTimeValue" and "YdTimeValue", unlike the greek names such as
                    // "Td$Delta".
                    long tdTimeValueValue = postrk.GetSubItemValue(item, subKey, "TdTimeValue");
                    if (tdTimeValueValue == long.MinValue)
                    {
                        sumpos.TdTimeValue = 0;
                        sumpos.TdTimeValueString = "";
                    }
                    else
                    {
                        sumpos.TdTimeValue = (decimal)tdTimeValueValue / 10000000000;
                        sumpos.TdTimeValueString = sumpos.TdTimeValue.ToString("N0");
                    }

                    long ydTimeValueValue = postrk.GetSubItemValue(item, subKey, "YdTimeValue");
                    if (ydTimeValueValue == long.MinValue)
                    {
                        sumpos.YdOrgTimeValue = 0;
                        sumpos.YdOrgTimeValueString = "";
                    }
                    else
                    {
                        sumpos.YdOrgTimeValue = (decimal)ydTimeValueValue / 10000000000;
                        sumpos.YdOrgTimeValueString = sumpos.YdOrgTimeValue.ToString("N0");
                    }

                    // The tracker's field names and the summary's property names differ here.
                    // "PnL" goes to TotalPnL, "TdPnL" to TdBSPnL and "YdPnL" to YdOrgPnL, and this
                    // code is the only place that shows the mapping.
                    long pnLValue = postrk.GetSubItemValue(item, subKey, "PnL");
                    if (pnLValue == long.MinValue)
                    {
                        sumpos.TotalPnL = 0;
                        sumpos.TotalPnLString = "";
                    }
                    else
                    {
                        sumpos.TotalPnL = (decimal)pnLValue / 10000000000;
                        sumpos.TotalPnLString = sumpos.TotalPnL.ToString("N0");
                    }

                    long tdPnLValue = postrk.GetSubItemValue(item, subKey, "TdPnL");
                    if (tdPnLValue == long.MinValue)
                    {
                        sumpos.TdBSPnL = 0;
                        sumpos.TdBSPnLString = "";
                    }
                    else
                    {
                        sumpos.TdBSPnL = (decimal)tdPnLValue / 10000000000;
                        sumpos.TdBSPnLString = sumpos.TdBSPnL.ToString("N0");
                    }

                    long ydPnLValue = postrk.GetSubItemValue(item, subKey, "YdPnL");
                    if (ydPnLValue == long.MinValue)
                    {
                        sumpos.YdOrgPnL = 0;
                        sumpos.YdOrgPnLString = "";
                    }
                    else
                    {
                        sumpos.YdOrgPnL = (decimal)ydPnLValue / 10000000000;
                        sumpos.YdOrgPnLString = sumpos.YdOrgPnL.ToString("N0");
                    }

                    // Theoretical PnL follows the same mapping: "TheoPnL" goes to TotalTheoPnL,
                    // "TdTheoPnL" to TdBSTheoPnL and "YdTheoPnL" to YdOrgTheoPnL.
                    long theoTotalPnLValue = postrk.GetSubItemValue(item, subKey, "TheoPnL");
                    if (theoTotalPnLValue == long.MinValue)
                    {
                        sumpos.TotalTheoPnL = 0;
                        sumpos.TotalTheoPnLString = "";
                    }
                    else
                    {
                        sumpos.TotalTheoPnL = (decimal)theoTotalPnLValue / 10000000000;
                        sumpos.TotalTheoPnLString = sumpos.TotalTheoPnL.ToString("N0");
                    }

                    long tdTeoPnLValue = postrk.GetSubItemValue(item, subKey, "TdTheoPnL");
                    if (tdTeoPnLValue == long.MinValue)
                    {
                        sumpos.TdBSTheoPnL = 0;
                        sumpos.TdBSTheoPnLString = "";
                    }
                    else
                    {
                        sumpos.TdBSTheoPnL = (decimal)tdTeoPnLValue / 10000000000;
                        sumpos.TdBSTheoPnLString = sumpos.TdBSTheoPnL.ToString("N0");
                    }

                    long ydTeoPnLValue = postrk.GetSubItemValue(item, subKey, "YdTheoPnL");
                    if (ydTeoPnLValue == long.MinValue)
                    {
                        sumpos.YdOrgTheoPnL = 0;
                        sumpos.YdOrgTheoPnLString = "";
                    }
                    else
                    {
                        sumpos.YdOrgTheoPnL = (decimal)ydTeoPnLValue / 10000000000;
                        sumpos.YdOrgTheoPnLString = sumpos.YdOrgTheoPnL.ToString("N0");
                    }

                    // Floating and closed PnL are read only as totals; neither has a today or
                    // yesterday variant.
                    long floatPnLValue = postrk.GetSubItemValue(item, subKey, "FloatPnL");

                    if (floatPnLValue == long.MinValue)
                    {
                        sumpos.TotalFloatPnL = 0;
                        sumpos.TotalFloatPnLString = "";
                    }
                    else
                    {
                        sumpos.TotalFloatPnL = (decimal)floatPnLValue / 10000000000;
                        sumpos.TotalFloatPnLString = sumpos.TotalFloatPnL.ToString("N0");
                    }

                    // ClosePnL is the last scaled money field before the unscaled counts below.
                    long closePnLValue = postrk.GetSubItemValue(item, subKey, "ClosePnL");
                    if (closePnLValue == long.MinValue)
                    {
                        sumpos.TotalClosePnL = 0;
                        sumpos.TotalClosePnLString = "";
                    }
                    else
                    {
                        sumpos.TotalClosePnL = (decimal)closePnLValue / 10000000000;
                        sumpos.TotalClosePnLString = sumpos.TotalClosePnL.ToString("N0");
                    }

                    // Open-interest, quantity and fill counts are cast straight to int with no
                    // sentinel check and no scaling. A long.MinValue here truncates to 0 in the
                    // default unchecked context, and a count past int range wraps around.
                    sumpos.D_CallOI = (int)postrk.GetSubItemValue(item, subKey, "CallOI");
                    sumpos.D_TdCallOI = (int)postrk.GetSubItemValue(item, subKey, "TdCallOI");
                    sumpos.D_YdOrgCallOI = (int)postrk.GetSubItemValue(item, subKey, "YdCallOI");
                    sumpos.D_PutOI = (int)postrk.GetSubItemValue(item, subKey, "PutOI");
                    sumpos.D_TdPutOI = (int)postrk.GetSubItemValue(item, subKey, "TdPutOI");
                    sumpos.D_YdOrgPutOI = (int)postrk.GetSubItemValue(item, subKey, "YdPutOI");
                    // Long and short open interest are read only as totals, while call and put
                    // open interest also have today and yesterday values.
                    sumpos.D_LongOI = (int)postrk.GetSubItemValue(item, subKey, "LongOI");
                    sumpos.D_ShortOI = (int)postrk.GetSubItemValue(item, subKey, "ShortOI");
                    sumpos.D_TdOpenQty = (int)postrk.GetSubItemValue(item, subKey, "TdOpenQty");
                    sumpos.D_TdCloseQty = (int)postrk.GetSubItemValue(item, subKey, "TdCloseQty");
                    // Fill counts come through unscaled, so a raw 25 means 25 fills, unlike the
                    // 10^10 fixed-point fields above.
                    sumpos.D_BuyFill = (int)postrk.GetSubItemValue(item, subKey, "BuyFill");
                    sumpos.D_SellFill = (int)postrk.GetSubItemValue(item, subKey, "SellFill");
                    sumpos.D_BSFill = (int)postrk.GetSubItemValue(item, subKey, "BSFill");
                    // The fill ratio is scaled by 10^10 like the greeks and uses the same
                    // long.MinValue sentinel check.
                    long posFillRatioValue = postrk.GetSubItemValue(item, subKey, "PosFillRatio");
                    if (posFillRatioValue == long.MinValue)
                    {
                        sumpos.PosFillRatio = 0;
                        sumpos.PosFillRatioString = "";
                    }
                    else
                    {
                        // The numeric ratio keeps its fraction, but the "N0" string drops it. A
                        // raw 2500000000 stores 0.25 yet displays "0", and 5000000000 stores 0.5
                        // and displays "1" because formatting rounds away from zero.
                        sumpos.PosFillRatio = (decimal)posFillRatioValue / 10000000000;
                        sumpos.PosFillRatioString = sumpos.PosFillRatio.ToString("N0");
                    }
                }

                // orgName starts empty so that an item key without ':' still yields a tuple with a
                // non-null org name.
                string orgName = "";
                string underlying;
                // Only the first two ':'-separated parts are used. Without a ':', orgName stays
                // empty and the whole key is taken as the underlying.
                if (item.Contains(":"))
                {
                    // Traced examples: "ORG:TXF:X" gives orgName "ORG" and underlying "TXF", and
                    // the trailing part is dropped. "ORG:" gives underlying "" and ":TXF" gives
                    // orgName "".
                    string[] items = item.Split(':');
                    orgName = items[0];
                    underlying = items[1];
                }
                else
                {
                    underlying = item;
                }
                // The tuple is created only after every sub-key has been read, so a subscriber
                // never sees a half-filled summary for this item.
                var sumposEvent = Tuple.Create(orgName, underlying, underlyingsign);
                // Subscribers receive (orgName, underlying, summary) on the UnderlyingUpdate
                // channel. They must tell group from single results by the org name.
                eventPlatformDictionary[EventPlatformChannelEnum.SummaryPositionGreeksUpdate].Publish(sumposEvent);
            }
        }

        /// <summary>
        /// Removes stored positions for one account under the position writer lock, which is taken
        /// with an infinite timeout. With no symbols it clears everything for the account;
        /// otherwise it clears only the listed symbols. Group and single accounts are kept in
        /// separate maps.
        /// </summary>
        private void RemovePositions(RemoveAccountPositionsCommand command)
        {
            // This key must have the same form as the one used when positions were stored, or the
            // whole-account and per-symbol removals below find nothing.
            string acctKey = command.ToAccountKey();
            // Nothing after this point runs inside a try/finally, so an exception thrown before
            // the release leaves the writer lock held.
            _PositionLock.AcquireWriterLock(-1);
            // The group flag on the command picks which map is changed. The other map is never
            // touched, so clearing a group account leaves single-account positions under the same
            // ids in place.
            if (command.IsGroupAccount)
            {
                // A null list and an empty list both mean "every position of the account", so
                // callers cannot use an empty list to remove nothing.
                if (command.Symbols == null || command.Symbols.Count == 0)
                {
                    if (_grpacctpositions.ContainsKey(acctKey))
                    {
                        _grpacctpositions.Remove(acctKey);
                    }

                    // Besides the exact account key, every entry whose key ends with
                    // ")BrokerID-AccountID" is removed, whatever its exchange, so an account whose
                    // id only begins with this one keeps its positions.
                    string suffix = string.Format("){0}-{1}", command.BrokerID, command.AccountID);
                    // Matching keys are collected first and removed afterwards, because a
                    // Dictionary cannot be modified while it is being enumerated.
                    var emptyEntries = new List<string>();
                    foreach (var item in _grpacctpositions)
                    {
                        // Traced example: BrokerID "B1" and AccountID "A1" give the suffix
                        // ")B1-A1". A key "X)B1-A1" matches and is removed, while "X)B1-A12" does
                        // not match.
                        if (item.Key.EndsWith(suffix))
                        {
                            emptyEntries.Add(item.Key);
                        }
                    }

                    foreach (var item in emptyEntries)
                    {
                        _grpacctpositions.Remove(item);
                    }
                }
                else
                {
                    // When the account key is absent, every listed symbol is skipped; the code
                    // does not search the suffix-matched entries for per-symbol removal.
                    if (_grpacctpositions.ContainsKey(acctKey))
                    {
                        foreach (var symbol in command.Symbols)
                        {
                            // A symbol's position key is built from exchange, symbol, broker and
                            // account via Position.KeyFormat. It must match the format used when
                            // positions were stored, or nothing is removed.
                            string posKey = string.Format(Position.KeyFormat, command.Exchange, symbol, command.BrokerID, command.AccountID);
                            // The inner map is keyed by the formatted position key, so a missing
                            // symbol is skipped quietly. Removing the last symbol leaves an empty
                            // inner map under acctKey rather than removing the account entry.
                            if (_grpacctpositions[acctKey].ContainsKey(posKey))
                            {
                                _grpacctpositions[acctKey].Remove(posKey);
                            }
                        }
                    }
                }
            }
            else
            {
                // The single-account branch repeats the group logic on _positions: the exact key
                // plus every ")BrokerID-AccountID" suffix match when no symbols are given, and
                // otherwise only the listed symbols under acctKey.
                if (command.Symbols == null || command.Symbols.Count == 0)
                {
                    if (_positions.ContainsKey(acctKey))
                    {
                        _positions.Remove(acctKey);
                    }
                    string suffix = string.Format("){0}-{1}", command.BrokerID, command.AccountID);
                    var emptyEntries = new List<string>();
                    foreach (var item in _positions)
                    {
                        if (item.Key.EndsWith(suffix))
                        {
                            emptyEntries.Add(item.Key);
                        }
                    }

                    foreach (var item in emptyEntries)
                    {
                        _positions.Remove(item);
                    }
                }
                else
                {
                    if (_positions.ContainsKey(acctKey))
                    {
                        foreach (var symbol in command.Symbols)
                        {
                            // The format must stay the same as in the group branch and as used
                            // when positions were stored. A change in one place alone makes
                            // per-symbol removals miss.
                            string posKey = string.Format(Position.KeyFormat, command.Exchange, symbol, command.BrokerID, command.AccountID);
                            if (_positions[acctKey].ContainsKey(posKey))
                            {
                                _positions[acctKey].Remove(posKey);
                            }
                        }
                    }
                }
            }
            // Until this release, every other reader or writer of _PositionLock waits, so the
            // whole removal, including the scans over all keys, counts as one change for them.
            _PositionLock.ReleaseWriterLock();
        }
        #endregion

        #region TradeAPI
        /// <summary>
        /// Handles command messages from the advanced trade API only by logging. It never changes
        /// _isConnected or raises OnInitialized, so connection state comes only from
        /// TradeAPI_OnCommandMsg.
        /// </summary>
        private void TradeAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Type 2 code 11 is dropped before any handling. Only codes 1 and 0 of type 2 are
            // logged.
            if (MsgType == 2 && MsgCode == 11) return;
            // Other message types, and type 2 codes other than 0 and 1, pass through with no log
            // entry.
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    case 1: _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAdvAPI Connected", _shortID)); break;
                    case 0: _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAdvAPI Disconnected", _shortID)); break;
                }
            }
        }
        protected void Connect(CTCTradeAPIEx tradeApi)
        {
            // The result of Trade.Connect is only logged here. Connection state is set later, when
            // TradeAPI_OnCommandMsg receives the control message.
            var connectType = Trade.Connect(tradeApi, 1);
            // The host, system name, service ID and connect type in the log come from instance
            // fields. Only tradeApi and the constant 1 are passed to Trade.Connect, so the log
            // shows the configured settings next to the call's result.
            _logManager.Info(string.Format("[{0}] TCoreOrderService Connect[{1},{2},{3},{4}] result[{5}]", _shortID, _hostAddress_, _systemName_, _serviceID_, _connectType_, connectType));
        }
        protected void TradeAPI_OnCommandMsg(int msgType, int msgCode, string msgContent)
        {
            // Every command message is first logged at Info level, so an error message (type 1)
            // produces both this Info line and the Error line below.
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnCommandMsg[{1},{2},{3}] ", _shortID, msgType, msgCode, msgContent));

            if (msgType == 1) //異常訊息
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService Error[{1}]", _shortID, msgContent));
            }
            else if (msgType == 2) //控制訊息
            {
                switch (msgCode)
                {
                    // On connect, the service marks itself connected and notifies OnInitialized
                    // before it subscribes to every trading topic. Handlers therefore run before
                    // the subscriptions exist.
                    case 1: //IDCenter Server已連線
                        _logManager.Info(string.Format("[{0}] TCoreOrderService Connected", _shortID));
                        // The flag is set before OnInitialized runs, so a handler that checks
                        // _isConnected already sees the service as connected.
                        _isConnected = true;
                        // This runs on every code-1 message, so a reconnect after a disconnect
                        // invokes OnInitialized(true) again and handlers must tolerate repeat
                        // calls.
                        OnInitialized?.Invoke(true);
                        // Subscriptions go through the _tradeApi field, not through the API passed
                        // to Connect, and are sent again on each reconnect.
                        foreach (var topic in TCoreTopicName.Subscirbe.AllSubTopicName)
                        {
                            _tradeApi.TopicSub(topic);
                        }

                        break;
                    case 0: //IDCenter Server已離線
                        _logManager.Info(string.Format("[{0}] TCoreOrderService Disconnected", _shortID));
                        // A disconnect only clears the flag. Topics are not unsubscribed and
                        // OnInitialized is not invoked with false, so listeners learn of the
                        // disconnect only through _isConnected.
                        _isConnected = false;
                        break;
                }
            }
            else if (msgType == 4) //系統訊息
            {

            }
        }


        /// <summary>
        /// Merges newAccounts into _singleExchangeAccounts and rebuilds the
        /// broker→account→exchange→symbol-type map. Accounts of the requested kind that are absent
        /// from newAccounts are moved into lstExistAccounts. Returns true if anything was added,
        /// changed or removed; returns false after any exception.
        /// </summary>
        protected bool UpdateTradingAccount(List<TradingAccount> newAccounts, CTCTradeAPIEx tradeApi, List<TradingAccount> lstExistAccounts, bool bIsGroupAcct = false)
        {
            // The result stays false unless an account is added, update() reports a change, or an
            // account of the matching kind is dropped. An unchanged list therefore returns false
            // even though the nested map was rebuilt.
            var bResult = false;
            try
            {
                // For group updates, only Group entries are pruned from the nested map, and any
                // level that ends up empty is then dropped. Normal entries stay. For single
                // updates, the whole map is cleared and rebuilt from newAccounts.
                if(bIsGroupAcct)
                {
                    // Broker ids whose account maps become empty are gathered here and removed
                    // after the outer loop ends.
                    var emptyBrokerIds = new List<string>();
                    foreach (var brokerid in _brokerid_accountid_orderexchange_symboltype_map.Keys)
                    {
                        var emptyAccountIds = new List<string>();
                        var exchangeAccountMap = _brokerid_accountid_orderexchange_symboltype_map[brokerid];
                        foreach (var accountid in exchangeAccountMap.Keys)
                        {
                            var emptyExchangeIds = new List<string>();
                            var symbolTypeAccountMap = exchangeAccountMap[accountid];
                            // Each level collects its keys first and removes them after the loop,
                            // because the dictionary being enumerated cannot be changed inside it.
                            foreach (var exchangeid in symbolTypeAccountMap.Keys)
                            {
                                var emptySymboltypes = new List<SymbolType>();
                                var tradingAccountMap = symbolTypeAccountMap[exchangeid];
                                foreach (var symboltypes in tradingAccountMap.Keys)
                                {
                                    // Traced example: broker B1, account A1 and exchange X map
                                    // Future to a group account and Option to a normal one. A
                                    // group update removes only Future, so X keeps Option and
                                    // stays; had X held only group entries, X, then A1 and then B1
                                    // would each be dropped as they emptied.
                                    if (tradingAccountMap[symboltypes].AccountGroupType == AccountGroupType.Group)
                                    {
                                        emptySymboltypes.Add(symboltypes);
                                    }
                                }
                                foreach (var symboltypes in emptySymboltypes)
                                {
                                    tradingAccountMap.Remove(symboltypes);
                                }
                                emptySymboltypes.Clear();
                                if (tradingAccountMap.Count <= 0)
                                {
                                    emptyExchangeIds.Add(exchangeid);
                                }
                            }
                            foreach (var exchangeid in emptyExchangeIds)
                            {
                                symbolTypeAccountMap.Remove(exchangeid);
                            }
                            emptyExchangeIds.Clear();
                            if (symbolTypeAccountMap.Count <= 0)
                            {
                                emptyAccountIds.Add(accountid);
                            }
                        }
                        foreach (var accountid in emptyAccountIds)
                        {
                            exchangeAccountMap.Remove(accountid);
                        }
                        emptyAccountIds.Clear();
                        if (exchangeAccountMap.Count <= 0)
                        {
                            emptyBrokerIds.Add(brokerid);
                        }
                    }
                    foreach (var brokerid in emptyBrokerIds)
                    {
                        _brokerid_accountid_orderexchange_symboltype_map.Remove(brokerid);
                    }
                    emptyBrokerIds.Clear();
                }
                else
                {
                    // The single-account path clears the whole nested map, group entries included,
                    // and then refills it only from newAccounts.
                    _brokerid_accountid_orderexchange_symboltype_map.Clear();
                }
                // Work happens on a copy that replaces the field only at the end. An exception
                // therefore leaves _singleExchangeAccounts unchanged, although the nested map may
                // already be partly modified.
                var workAccountsDictionary = new Dictionary<string, TradingAccount>(_singleExchangeAccounts);
                // This set starts as every key known before the merge. Each key met in newAccounts
                // is struck out, so what remains afterwards is exactly the accounts missing from
                // this update.
                var currentExistAcctKeys = new HashSet<string>(_singleExchangeAccounts.Keys.ToList());
                foreach (var account in newAccounts)
                {
                    // Two entries in newAccounts with the same key are not both added. The first
                    // is stored and the second goes through the update() path against it.
                    var accountKey = account.ToString();
                    if (currentExistAcctKeys.Contains(accountKey))
                    {
                        currentExistAcctKeys.Remove(accountKey);
                    }

                    if (workAccountsDictionary.ContainsKey(accountKey))
                    {
                        // A known account is updated in place through update(). Its stored
                        // instance is then registered in the map again below.
                        if (workAccountsDictionary[accountKey].update(account))
                        {
                            bResult = true;
                        }
                    }
                    else
                    {
                        // A new account is stored as the given instance, so the caller's object
                        // becomes the one held in both the dictionary and the nested map.
                        workAccountsDictionary.Add(accountKey, account);
                        bResult = true;
                    }
                    // The map always receives the instance held in the work dictionary, so after
                    // an update() the map and the dictionary share the same object.
                    var mapAccount = workAccountsDictionary[accountKey];
                    {
                        // Each level of the nested map is created only when missing, so accounts
                        // that share a broker, account id and exchange end up under one shared
                        // inner dictionary.
                        if (!_brokerid_accountid_orderexchange_symboltype_map.ContainsKey(mapAccount.BrokerId))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map.Add(mapAccount.BrokerId, new Dictionary<string, Dictionary<string, Dictionary<SymbolType, TradingAccount>>>());
                        }
                        if (!_brokerid_accountid_orderexchange_symboltype_map[mapAccount.BrokerId].ContainsKey(mapAccount.AccountId))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map[mapAccount.BrokerId].Add(mapAccount.AccountId, new Dictionary<string, Dictionary<SymbolType, TradingAccount>>());
                        }
                        if (!_brokerid_accountid_orderexchange_symboltype_map[mapAccount.BrokerId][mapAccount.AccountId].ContainsKey(mapAccount.OrderExchange))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map[mapAccount.BrokerId][mapAccount.AccountId].Add(mapAccount.OrderExchange, new Dictionary<SymbolType, TradingAccount>());
                        }
                        // Every symbol type the account declares gets its own slot, so one account
                        // can fill several slots under the same exchange.
                        foreach (var symboltype in mapAccount.SymbolTypeHashSet)
                        {
                            // The first account registered for a given
                            // broker/account/exchange/symbol type wins; later ones for the same
                            // slot are ignored.
                            if (!_brokerid_accountid_orderexchange_symboltype_map[mapAccount.BrokerId][mapAccount.AccountId][mapAccount.OrderExchange].ContainsKey(symboltype))
                            {
                                _brokerid_accountid_orderexchange_symboltype_map[mapAccount.BrokerId][mapAccount.AccountId][mapAccount.OrderExchange].Add(symboltype, mapAccount);
                            }
                        }
                    }
                }

                // Keys still left here were not in newAccounts. They are removed only when their
                // group type matches the kind being updated, so a group refresh never drops normal
                // accounts, and the reverse holds too.
                foreach (var accountKey in currentExistAcctKeys)
                {
                    // The indexer cannot miss here, because these keys all came from the original
                    // dictionary and the loop above only adds or updates entries in the copy.
                    var previousExistAccount = workAccountsDictionary[accountKey];
                    if ((bIsGroupAcct && previousExistAccount.AccountGroupType == AccountGroupType.Group) || (!bIsGroupAcct && previousExistAccount.AccountGroupType == AccountGroupType.Normal))
                    {
                        // Dropped accounts are appended to the caller's list, which is not cleared
                        // first, so the caller sees them mixed with anything already there.
                        lstExistAccounts.Add(previousExistAccount);
                        workAccountsDictionary.Remove(accountKey);
                        bResult = true;
                    }
                }

                // The field is replaced by one reference assignment, so code reading
                // _singleExchangeAccounts sees either the old dictionary or the complete new one,
                // never a half-merged copy.
                _singleExchangeAccounts = workAccountsDictionary;
            }
            catch (Exception ex)
            {
                // The log text tells a group refresh apart from a single-account refresh, which is
                // the only sign in the log of which kind failed.
                if(bIsGroupAcct) _logManager.Error(string.Format("[{0}] TCoreOrderService UpdateTradingGropuAccount exception {1}", _shortID, ex.ToString()));
                else _logManager.Error(string.Format("[{0}] TCoreOrderService UpdateTradingAccount exception {1}", _shortID, ex.ToString()));
                // Any change already made before the exception is not reported as a change, so
                // callers cannot rely on false meaning nothing was modified.
                bResult = false;
            }

            // The return value covers both the dictionary merge and the removals, but not whether
            // the nested map changed.
            return bResult;
        }

        #endregion
        #region FireAccountUpdate
        /// <summary>
        /// This runs forever on its own thread. It waits for the bFireAccountUpdate flag, then
        /// raises OnAccountUpdate and queries all positions.
        /// </summary>
        public void FireAccountUpdate()
        {
            // The loop has no exit condition, so the thread running it lives until the process
            // ends.
            while (true)
            {
                // SpinUntil busy-waits and yields until the flag is set.
                SpinWait.SpinUntil(() => bFireAccountUpdate);
                // The short pause lets several flag sets arrive before the flag is cleared, so
                // they collapse into one update.
                Thread.Sleep(200);
                // The flag is cleared only after the pause, so sets during the pause merge into
                // this round, while a set arriving after the clear starts the next round.
                bFireAccountUpdate = false;
                // With no OnAccountUpdate subscriber the flag is still cleared, so that request is
                // dropped and no position query is made.
                if (OnAccountUpdate != null)
                {
                    // The event runs on this loop's thread, so a slow handler delays the position
                    // query and any later update round.
                    OnAccountUpdate();
                    Thread.Sleep(100);
                    // Positions are queried only when someone subscribes to OnAccountUpdate, and
                    // only after a short delay following the event.
                    QueryPosition("", "", "", null, "");
                }
            }
        }
        #endregion
    }
    #endregion
}
